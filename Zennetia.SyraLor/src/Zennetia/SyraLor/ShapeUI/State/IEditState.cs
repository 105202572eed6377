namespace Zennetia.SyraLor.ShapeUI.State
{
	/// <summary>
	/// A state that edits a shape; Apply keeps the edit.
	/// </summary>
	public interface IEditState : IState
	{
	}
}
