// Stand-in for 2D Toolkit's tk2dTextMesh: a text label with a colour; Commit has nothing to rebuild.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	[SerializeField]
	private string textValue = "";
	[SerializeField]
	private Color colorValue = Color.white;

	public string text
	{
		get { return textValue; }
		set { textValue = value; }
	}

	public Color color
	{
		get { return colorValue; }
		set { colorValue = value; }
	}

	/// <summary>
	/// Empty; tk2d's rebuilds the mesh.
	/// </summary>
	public void Commit()
	{
	}
}
