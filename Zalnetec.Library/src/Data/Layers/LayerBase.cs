using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Zalnetec.Library.Data.Layers {
  /// <summary>
  /// Basisklasse für Layer-Objekte
  /// </summary>
  public abstract class LayerBase<T> : ILayer where T : LayerObject {

    /// <summary>
    /// Gibt alle Objekte vom Typ T zurück, die sich aktuell im Layer befinden
    /// </summary>
    protected abstract IReadOnlyCollection<T> GetLayerItems();

    /// <summary>
    /// Fügt einen Eintrag ab, ohne zu überprüfen ob es den Eintrag bereits im Layer gibt
    /// </summary>
    /// <param name="item">Element</param>
    protected abstract void AddItem(T item);

    /// <summary>
    /// Löscht ein Element aus dem Layer
    /// </summary>
    /// <param name="item">Element</param>
    /// <returns>Überprüft ob das Element erfolgreich gelöscht wurde</returns>
    protected abstract bool RemoveItem(T item);

    /// <summary>
    /// Überprüft ob ein Element im Layer vorhanden ist
    /// </summary>
    /// <param name="item">Element</param>
    /// <returns>True, wenn das Element im Layer vorhanden ist, ansonsten False</returns>
    protected abstract bool ExistsItem(T item);


    #region Layer

    /// <summary>
    /// Saved objects (with an ID) live in this cache, and unsaved objects in the subclass storage.
    /// The initial cache is not subscribed to; the handlers are attached only when a cache is
    /// assigned through DatabaseCache.
    /// </summary>
    private IdCache<T> databaseCache = new IdCache<T>();

    /// <summary>
    /// Verwaltung des Caches von Elementen des Layer-Typs
    /// </summary>
    public IdCache<T> DatabaseCache {
      get { return databaseCache; }
      set {
        // Handlers on a previously assigned cache stay attached. Assigning the same cache again
        // subscribes the handlers twice.
        databaseCache = value;
        databaseCache.ItemsAdded += Handle_DatabaseCache_ItemsAdded;
        databaseCache.ItemsRemoved += Handle_DatabaseCache_ItemsRemoved;
      }
    }

    /// <summary>
    /// Eventhändler für ItemsRemoved Event des DatabaseCache. Datenbank hat Element aus dem Index entfernt.
    /// Meldet die Elemente von der Überwachung ab.
    /// </summary>
    /// <param name="items">Entfernte Elemente</param>
    protected virtual void Handle_DatabaseCache_ItemsRemoved(IReadOnlyCollection<T> items) {
      foreach (T item in items) {
        // Removed items stop forwarding their property changes to this layer.
        item.PropertyChanged -= HandleLayerObject_PropertyChanged;
      }
      if (items.Count > 0) {
        OnItemsChanged();
        OnItemsRemoved(items);
      }
    }

    /// <summary>
    /// Eventhändler für ItemsAdded Event des DatabaseCache. Datenbank speichert irgendwo ein Element was in den Index aufgenommen wird.
    /// Entfernt die hinzugekommenen Elemente aus dem Layer.
    /// </summary>
    /// <param name="items">Hinzugefügte Elemente</param>
    protected virtual void Handle_DatabaseCache_ItemsAdded(IReadOnlyCollection<T> items) {
      foreach (T item in items) {
        // An item the cache takes over leaves the layer storage. It was already subscribed in
        // AddMany, so only items new to the layer are subscribed here, which keeps handlers from
        // being attached twice.
        if (ExistsItem(item)) {
          // Element wird bereits im Layer bereitgehalten
          RemoveItem(item);
        }
        else {
          item.PropertyChanged += HandleLayerObject_PropertyChanged;
        }
      }
      if (items.Count > 0) {
        OnItemsChanged();
        OnItemsAdded(items);
      }
    }

    private bool isInitialized;

    /// <summary>
    /// Ermittelt oder setzt ob der Layer initialisiert ist, das heißt ob er aus der Datenbank geladen bzw. Änderungen gesichert wurden.
    /// </summary>
    public bool IsInitialized {
      get { return isInitialized; }
      protected set { isInitialized = value; }
    }

    /// <summary>
    /// Gibt den Typ des LayerObjektes zurück
    /// </summary>
    public Type LayerType {
      get { return typeof(T); }
    }

    /// <summary>
    /// Gibt die Anzahl der Objekte aus sowohl aus dem Cache als auch aus dem Layer.
    /// </summary>
    public int Count {
      get {
        // Enumerates cache and layer storage on every call. The null placeholder is not counted.
        return GetAllItems().Count();
      }
    }

    /// <summary>
    /// Ermittelt einen Eintrag anhand des Namens, es wird zuerst im Cache geschaut ob vorhanden, wenn nicht vorhanden
    /// wird im Layer geschaut. Sofern nichts gefunden wird wird null zurückgegeben.
    /// </summary>
    /// <param name="name">Name</param>
    /// <returns></returns>
    public virtual T Get(string name) {
      // Cached items come first, so a saved item wins over an unsaved one with the same name.
      foreach (T item in GetAllItems()) {
        if (item.Name == name) {
          return item;
        }
      }
      return null;
    }

    /// <summary>
    /// Ermittelt einen DB-Eintrag aus dem Cache, wenn nichts vorhanden ist wird null zurückgegeben
    /// </summary>
    /// <param name="id">ID des DB-Eintrages</param>
    public T Get(int id) {
      // Only saved items can be found by ID. NoId returns null through the placeholder.
      return databaseCache.Get(id);
    }

    /// <summary>
    /// Fügt ein Element ins Layer ein, nicht aber ist ein Save nötig.
    /// </summary>
    /// <param name="item">zu speicherndes Element</param>
    public void Add(T item) {
      List<T> items = new List<T>();
      items.Add(item);
      AddMany(items);
    }

    /// <summary>
    /// Fügt mehrere Elemente ins Layer ein. Speichern ist bei Bedarf mit der Methode Save aus dem Datenbankzugriff notwendig.
    /// </summary>
    /// <param name="items">Elemente</param>
    /// <returns>Anzahl der tatsächlich hinzugefügten Elemente. Enthält das Layer bereits ein Element wird die Anzahl NICHT erhöht.</returns>
    public virtual int AddMany(IReadOnlyCollection<T> items) {
      int addedItems = 0;
      foreach (T item in items) {
        // An item with an ID that is not cached yet goes into the layer storage like an unsaved
        // one.
        if (Exists(item) == false) {
          item.PropertyChanged += HandleLayerObject_PropertyChanged;
          AddItem(item);
          addedItems++;
        }
      }
      if (addedItems > 0) {
        OnItemsChanged();
        // ItemsAdded receives the whole input, including items skipped as already present.
        // IsInitialized becomes true only when at least one item was added.
        OnItemsAdded(items);
        IsInitialized = true;
      }
      return addedItems;
    }

    /// <summary>
    /// Entfernt ein Element ohne ID aus dem Layer
    /// </summary>
    /// <param name="item">zu entfernendes Element</param>
    /// <returns>true, wenn das Element entfernt wurde</returns>
    public bool Remove(T item) {
      // Items with an ID are never removed here and the method returns false. They leave the layer
      // when the cache removes them.
      if (item.HasId) {
        // Entfernen mit RemoveMany()
        return false;
      }

      if (RemoveItem(item)) {
        item.PropertyChanged -= HandleLayerObject_PropertyChanged;
        OnItemsChanged();
        OnItemsRemoved(new List<T>() { item });
        return true;
      }
      return false;
    }

    /// <summary>
    /// Löscht die übergebenen Elemente aus dem Layer
    /// </summary>
    public void RemoveMany(IReadOnlyCollection<T> items) {
      // Zuerst alle ohne ID (aus dem Layer) entfernen:
      foreach (T item in items.Where(item => item.HasId == false).ToList()) {
        // Only items without an ID are removed from the layer storage. Both events are still
        // raised with the whole input, even when it is empty.
        RemoveItem(item);
        item.PropertyChanged -= HandleLayerObject_PropertyChanged;
      }
      OnItemsChanged();
      OnItemsRemoved(items);
    }

    public void Clear() {
      // Affects only the layer storage. Cached items remain.
      RemoveMany(GetLayerItems());
    }

    public override string ToString() {
      return LayerType.Name;
    }

    /// <summary>
    /// Ermittelt ob der Eintrag bereits im Layer enthalten ist
    /// </summary>
    /// <param name="item">mit Name zu überprüfendes Element</param>
    public bool Exists(T item) {
      if (item.HasId) {
        // Saved items count as present when their ID is cached. Unsaved items are checked by the
        // subclass rule: the name in UniqueNameLayer, object equality in DefaultLayer.
        return databaseCache.IsCached(item.Id);
      }
      else {
        return ExistsItem(item);
      }
    }

    /// <summary>
    /// Überprüft ob es den Namen im Layer gibt
    /// </summary>
    /// <param name="name">Name</param>
    /// <returns>wenn der Namen existiert wird true ansonsten false zurückgegeben</returns>
    public abstract bool Exists(string name);

    /// <summary>
    /// Ermittelt alle aktuell im Cache sowie im Layer vorgehaltenen Objekte, das ist im Grunde die Vereinigung
    /// der Ergebnismengen beider Caches / Layer
    /// </summary>
    /// <param name="sorted">true, wenn sortiert werden soll, sonst false</param>
    /// <returns>Liste der Elemente</returns>
    public List<T> All(bool sorted = true) {
      List<T> items = new List<T>(GetAllItems());
      if (sorted) {
        // Sort uses LayerObject.CompareTo, a culture-sensitive comparison of Name.
        items.Sort();
      }
      return items;
    }

    /// <summary>
    /// Ermittelt alle aktuell im Cache sowie im Layer vorgehaltenen Objekte, das ist im Grunde die Vereinigung
    /// der Ergebnismengen beider Caches / Layer
    /// </summary>
    protected IEnumerable<T> GetAllItems() {
      // The null NoId placeholder is filtered out. Each call builds a new list, cache items first,
      // then layer items.
      List<T> items = new List<T>(DatabaseCache.All().Where(x => x != null));
      items.AddRange(GetLayerItems());
      return items;
    }

    /// <summary>
    /// Eventhändler welcher ausgelöst wird, wenn Daten sich geändert haben (auch ohne direkten Zusammenhang mit Hinzufügen oder Entfernen von Elementen)
    /// </summary>
    public event LayerDelegates.LayerItemsChangedEventHandler ItemsChanged;

    /// <summary>
    /// Eventhändler welcher ausgelöst wird, wenn dem Cache neue Elemente hinzugefügt worden sind
    /// </summary>
    public event LayerDelegates.LayerItemsAddedEventHandler ItemsAdded;

    /// <summary>
    /// Eventhändler welcher ausgelöst wird, wenn dem Cache Elemente entfenrt worden sind
    /// </summary>
    public event LayerDelegates.LayerItemsRemovedEventHandler ItemsRemoved;

    /// <summary>
    /// Eventhändler welcher ausgelöst wird, wenn sich der Active-Status eines LayerObjekte im Cache geändert hat
    /// </summary>
    public event LayerDelegates.LayerItemsIsActiveChangedEventHandler ItemsIsActiveChanged;

    /// <summary>
    /// Eventhändler welcher ausgelöst wird, wenn sich eine Eigenschft eines LayerObjektes geändert hat
    /// </summary>
    public event LayerDelegates.LayerItemPropertyChangedEventHandler ItemPropertyChanged;

    protected void OnItemsChanged() {
      ItemsChanged?.Invoke(this);
    }

    protected void OnItemsAdded(IEnumerable<T> addedItems) {
      ItemsAdded?.Invoke(this, addedItems);
    }

    protected void OnItemsRemoved(IEnumerable<T> removedItems) {
      ItemsRemoved?.Invoke(this, removedItems);
    }

    protected void OnItemsIsActiveChanged(LayerObject lo) {
      OnItemsIsActiveChanged(new List<LayerObject>() { lo });
    }

    protected void OnItemsIsActiveChanged(IEnumerable<LayerObject> objects) {
      ItemsIsActiveChanged?.Invoke(objects);
    }

    protected void OnItemPropertyChanged(LayerObject lo, string propertyname) {
      ItemPropertyChanged?.Invoke(lo, propertyname);
    }

    protected void HandleLayerObject_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      // IsActive changes are never forwarded as ItemPropertyChanged. During a bulk Activate or
      // Deactivate they are suppressed here, so one collective event can be raised instead.
      if (e.PropertyName == "IsActive") {
        if (raiseOnItemsIsActiveChangedEvent) {
          // sender as LayerObject yields null if the sender is of another type.
          OnItemsIsActiveChanged(sender as LayerObject);
        }
      }
      else {
        OnItemPropertyChanged(sender as LayerObject, e.PropertyName);
      }
    }

    /// <summary>
    /// Ermittelt alle aktuell im Cache sowie im Layer vorgehaltenen Objekte, das ist im Grunde die Vereinigung
    /// der Ergebnismengen beider Caches / Layer
    /// </summary>
    /// <param name="sorted">true, wenn sortiert werden soll, sonst false</param>
    /// <returns>Liste der Elemente</returns>
    IEnumerable<LayerObject> ILayer.All(bool sorted) {
      List<LayerObject> objects = new List<LayerObject>();
      foreach (T o in GetAllItems()) {
        objects.Add(o);
      }

      if (sorted) {
        objects.Sort();
      }

      return objects;
    }

    /// <summary>
    /// Aktiviert alle Elemente im Cache
    /// </summary>
    public void Activate() {
      IEnumerable<T> items = GetAllItems();
      Activate(items);
    }

    /// <summary>
    /// Aktiviert die in der Liste enthaltenen Elemente
    /// </summary>
    public void Activate(IEnumerable items) {
      // Per-item IsActive events are suppressed for the loop, then one event carries the whole
      // list. The list also contains items that already had the target state. An element that is
      // not a T throws InvalidCastException.
      raiseOnItemsIsActiveChangedEvent = false;
      List<T> changedItems = new List<T>();
      foreach (T ro in items) {
        ro.IsActive = true;
        changedItems.Add(ro);
      }
      raiseOnItemsIsActiveChangedEvent = true;
      OnItemsIsActiveChanged(changedItems);
    }

    /// <summary>
    /// Deaktiviert alle Elemente im Cache
    /// </summary>
    public void Deactivate() {
      IEnumerable<T> items = GetAllItems();
      Deactivate(items);
    }

    /// <summary>
    /// Deaktiviert die in der Liste enthaltenen Elemente
    /// </summary>
    public void Deactivate(IEnumerable items) {
      // Same suppression as in Activate, for the opposite value.
      raiseOnItemsIsActiveChangedEvent = false;
      List<T> changedItems = new List<T>();
      foreach (T ro in items) {
        ro.IsActive = false;
        changedItems.Add(ro);
      }
      raiseOnItemsIsActiveChangedEvent = true;
      OnItemsIsActiveChanged(changedItems);
    }

    /// <summary>
    /// Shared instance state that is true except while a bulk change is running.
    /// </summary>
    private bool raiseOnItemsIsActiveChangedEvent = true;

    #endregion

    #region Serializable

    /// <summary>
    /// Validiert alle Layer-Objekte und speichert sie über die Datenbank der Ressourcen.
    /// </summary>
    /// <param name="resources">Ressourcen mit Validatoren und Datenbankzugriff</param>
    public void SaveAll(IResourceManager resources) {
      List<T> items = new List<T>(GetAllItems());
      // An empty layer skips the validator lookup and the save.
      if (items.Count > 0) {
        IValidator<T> validator = resources.GetValidator<T>();
        // All items are validated before any is saved, so an exception from Validate stops the
        // whole save. Without a validator, items are saved unvalidated.
        if (validator != null) {
          foreach (T item in items) {
            validator.Validate(item);
          }
        }
        resources.Database.Save(items);
      }
    }

    #endregion

  }
}
