namespace Zennetia.SyraLor
{
	/// <summary>
	/// A screen point with fractional coordinates.
	/// </summary>
	internal struct PointD
	{
		public double X;
		public double Y;

		public PointD(double x, double y)
		{
			X = x;
			Y = y;
		}
	}
}
