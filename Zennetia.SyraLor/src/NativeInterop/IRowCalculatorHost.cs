/*
 * Row calculator that is also a task controller; it computes the block of rowCount rows starting
 * at startRow, each across columnCount columns.
 */
using Zennetia.SyraLor;
using Zennetia.SyraLor.InternalAPI.Routing;

namespace NativeInterop
{
    internal interface IRowCalculatorHost : IRowCalculator, ITaskController
    {
        void CalculateRows(RouteStop[] stops, uint startRow, uint rowCount, uint columnCount);
    }
}
