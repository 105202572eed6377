using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zennetia.SyraLor.ShapeUI.State
{
	public interface IState
	{
		/// <summary>
		/// Returns true if no furthur rendering should occour as we don't have the default pan state fallback.
		/// </summary>
		bool OnMouseMove( object sender, MouseEventArgs e );
		/// <summary>
		/// Like OnMouseMove, returning true stops any further handling of the event.
		/// </summary>
		bool OnMouseUp( object sender, MouseEventArgs e );
		bool OnMouseDown( object sender, MouseEventArgs e );
		bool OnMouseClick( object sender, MouseEventArgs e );
      bool OnMouseLeave( object sender, EventArgs e );
		void Render( Graphics graphics, RenderContext rc );
      /// <summary>
      /// Begin and End bracket the time a state is active, and they should be called in pairs.
      /// </summary>
      void Begin();
      void End();
		/// <summary>
		/// Applies the edit that this state has made.
		/// </summary>
		void Apply();
	}

	public interface ISelectState : IState
	{
		/// <summary>
		/// The shape that is currently selected. It may be null when nothing is selected.
		/// </summary>
		ShapeEntity Selection { get; }
	}
}
