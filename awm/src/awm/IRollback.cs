/*
 * Generic contract with a single Rollback method taking an original value of the type parameter.
 */
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using System.Xml.Serialization;
using Zalnetec.Library.IO;
using zalnetec.awm.Database.DirtyHandlers;
using Zalnetec.Library.Data;

namespace zalnetec.awm

{
    public interface IRollback<T>
    {
        void Rollback(T original);     
    }   
}
