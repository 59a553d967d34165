// Stand-in for Anti-Cheat Toolkit's ObscuredBool: a bool kept as a plain value.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredBool
	{
		private bool value;

		private ObscuredBool(bool value)
		{
			this.value = value;
		}

		public static implicit operator ObscuredBool(bool value)
		{
			return new ObscuredBool(value);
		}

		public static implicit operator bool(ObscuredBool value)
		{
			return value.value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}
}
