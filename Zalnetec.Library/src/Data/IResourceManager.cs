/*
 * Bundles per-type validators, the database facade and report creation for batches of
 * LayerObjects; ILayer.SaveAll receives one.
 */
using System.Collections.Generic;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Database;

namespace Zalnetec.Library.Data
{
    public interface IResourceManager
    {
        IValidator<T> GetValidator<T>() where T : LayerObject;
        IFacade Database { get; }
        void CreateReports<T>(IEnumerable<T> items) where T : LayerObject;
    }
}
