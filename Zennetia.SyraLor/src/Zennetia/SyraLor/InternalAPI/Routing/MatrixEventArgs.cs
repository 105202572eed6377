/*
 * Passes a route matrix and its RouteMatrixType to event handlers, as two readonly fields that are
 * set only by the constructor.
 */
using System;
using Zennetia.SyraLor.Util;
using System.Xml.Serialization;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.InternalAPI.Routing
{
	public class MatrixEventArgs : EventArgs
	{
		public readonly IRouteMatrix Matrix;

		public readonly RouteMatrixType MatrixType;

		public MatrixEventArgs(IRouteMatrix matrix, RouteMatrixType matrixType)
		{
			Matrix = matrix;
			MatrixType = matrixType;
		}
	}
}
