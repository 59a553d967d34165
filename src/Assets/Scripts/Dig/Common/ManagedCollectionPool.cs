using System.Collections.Generic;
using UnityEngine;

namespace Dig.Common
{
	/// <summary>
	/// A pool of clones of one prefab under one parent, made up front and grown when every clone is in use
	/// </summary>
	public class ManagedCollectionPool
	{
		private GameObject prefab;
		private Transform parent;
		private List<GameObject> items = new List<GameObject>();

		public ManagedCollectionPool(GameObject prefab, Transform parent, int size)
		{
			this.prefab = prefab;
			this.parent = parent;

			for (int i = 0; i < size; i++)
			{
				AddItem();
			}
		}

		/// <summary>
		/// A clone that is not in use: inactive, or a particle effect that has stopped playing
		/// </summary>
		public GameObject GetAvailable()
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (!items[i].activeSelf)
				{
					return items[i];
				}

				ParticleSystem p = items[i].GetComponent<ParticleSystem>();
				if (p != null && !p.isPlaying)
				{
					return items[i];
				}
			}

			return AddItem();
		}

		private GameObject AddItem()
		{
			GameObject go = GameObject.Instantiate(prefab);
			go.transform.parent = parent;
			go.SetActive(false);
			items.Add(go);
			return go;
		}
	}
}
