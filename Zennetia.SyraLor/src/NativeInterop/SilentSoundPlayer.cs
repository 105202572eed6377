using Zennetia.SyraLor;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
	/// <summary>
	/// Provide an empty / nosound sound player
	/// </summary>
	class SilentSoundPlayer : ISoundPlayer
	{
		/// <summary>
		/// Always reports zero volume and ignores any value set.
		/// </summary>
		public ushort Volume
		{
			get { return 0; }
			set { }
		}
		public void PlaySync(string filename)
		{

		}
	}
}
