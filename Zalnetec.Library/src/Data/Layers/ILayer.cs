using System.Collections.Generic;

namespace Zalnetec.Library.Data.Layers
{
    /// <summary>
    /// Interface für alle Collections innerhalb der Layerobjekte
    /// </summary>
    public interface ILayer
    {
        /// <summary>
        /// Bei Änderung eines Items
        /// </summary>
        event LayerDelegates.LayerItemsChangedEventHandler ItemsChanged;
        /// <summary>
        /// Bei Änderung der <see cref="LayerObject.IsActive"/> Eigenschaft
        /// </summary>
        event LayerDelegates.LayerItemsIsActiveChangedEventHandler ItemsIsActiveChanged;
        /// <summary>
        /// Bei Änderung einer Eigenschaft von <see cref="LayerObject"/>.
        /// </summary>
        event LayerDelegates.LayerItemPropertyChangedEventHandler ItemPropertyChanged;
        /// <summary>
        /// Bei dem Entfernen eines Items
        /// </summary>
        event LayerDelegates.LayerItemsRemovedEventHandler ItemsRemoved;
        /// <summary>
        /// Bei dem Hinzufügen eines Items
        /// </summary>
        event LayerDelegates.LayerItemsAddedEventHandler ItemsAdded;

        /// <summary>
        /// Gibt die Items in dieser Liste zurück
        /// </summary>
        /// <param name="sorted">Soll die Liste sortiert werden?</param>
        /// <returns></returns>
        IEnumerable<LayerObject> All(bool sorted = true);

        /// <summary>
        /// Aktiviert die Items dieser Liste
        /// </summary>
        void Activate();

        /// <summary>
        /// Aktiviert die Items in der Übergebenen Sequenz
        /// </summary>
        /// <param name="items"></param>
        void Activate(System.Collections.IEnumerable items);

        /// <summary>
        /// Deaktiviert die Items dieser Liste
        /// </summary>
        void Deactivate();

        /// <summary>
        /// Deaktiviert die Items in der Übergebenen Sequenz
        /// </summary>
        /// <param name="items"></param>
        void Deactivate(System.Collections.IEnumerable items);

        /// <summary>
        /// Speichert alle geänderten Objekt der Liste
        /// </summary>
        void SaveAll(IResourceManager resources);

        /// <summary>
        /// Überprüft ob Objekte '<paramref name="name"/>' in der Liste vorhanden ist
        /// </summary>
        /// <param name="name">Name, nach dessen vorhandensein geprüft wird</param>
        /// <returns><c>true</c> falls das Objekt gefunden wurde, sonst <c>false</c></returns>
        bool Exists(string name);
    }
}
