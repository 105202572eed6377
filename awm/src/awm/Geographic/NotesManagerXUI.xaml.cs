/*
 * A WPF panel that lists map notes, filters them by edit state, group and search text, and lets
 * the user create, edit, move, copy, delete, save, export and import them. Initialize must run
 * once before use: it stores the map host, subscribes to the note layer's change events, applies
 * IsUacAllowed results to buttons and menus, and caches the status filter menu items. Every later
 * layer change or filter change rebuilds the list through UpdateCommentList on the control's
 * dispatcher. Map interaction goes through EditNoteToolArcGis instances, whose created, selected,
 * moved and delete events are routed back into the list and the shared note resources.
 */
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using zalnetec.awm.ArcGis.MapTools.Geographic.Notes;
using Zalnetec.Library.Serialization;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.Maps;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using zalnetec.awm.Data;
using zalnetec.awm.Visuals;
using zalnetec.awm.WebService;
using Microsoft.Win32;

namespace zalnetec.awm.Geographic
{
    /// <summary>
    /// Interaction logic for NotesManagerXUI.xaml
    /// </summary>
    public partial class NotesManagerXUI : UserControl, IHotKeyHandler
    {
        /// <summary>
        /// Carries the tracking and waypoint ids from the embedded comment view up to whoever hosts
        /// this panel.
        /// </summary>
        public event Action<int, int> TrackingLoadRequested;

        protected void RaiseTrackingLoadRequested(int trackingId, int waypointId)
        {
            // With no subscriber attached the request is dropped without error.
            TrackingLoadRequested?.Invoke(trackingId, waypointId);
        }

        bool isInitialized = false;
        IMapHost mapHost;

        MenuItem menuItemStateAccepted;
        MenuItem menuItemStateRejected;
        MenuItem menuItemStateNew;
        MenuItem menuItemStateInProgress;

        public NotesManagerXUI()
        {
            this.InitializeComponent();

            // Forwarding is wired in the constructor, so it works even before Initialize has been
            // called.
            this.commentUI.TrackingLoadRequested += this.commentUI_TrackingLoadRequested;
        }

        private void commentUI_TrackingLoadRequested(int trackingId, int waypointId)
        {
            this.RaiseTrackingLoadRequested(trackingId, waypointId);
        }


        /// <summary>
        /// Stores the map host used by every tool and jump action, then builds the first group and
        /// note lists; a second call throws before any handler is subscribed twice.
        /// </summary>
        public void Initialize(IMapHost mapHost)
        {
            if (isInitialized)
            {
                throw new Exception("The CommentManagerXUI may only be initialized once");
            }
            this.mapHost = mapHost;

            // Comment-ICollection
            Impl.Instance.Resources.GetILayer<Note>().ItemsChanged += CommentLayer_ItemsChanged;
            // Both layer events keep the lists in step with the shared note collection, including
            // changes made by map tools or the import thread.
            Impl.Instance.Resources.GetILayer<Note>().ItemPropertyChanged += CommentLayer_ItemPropertyChanged;

            // Uac
            this.buttonNew.SetVisibility(Impl.Instance.IsUacAllowed("Comments.Create"));
            // Saving and editing share the same permission key, so a user without it sees neither
            // the save, edit nor edit-state controls.
            this.buttonSaveAll.SetVisibility(Impl.Instance.IsUacAllowed("Comments.Change"));
            this.buttonEdit.SetVisibility(Impl.Instance.IsUacAllowed("Comments.Change"));
            this.columnEditState.SetVisibility(Impl.Instance.IsUacAllowed("Comments.Change"));
            this.buttonDelete.SetVisibility(Impl.Instance.IsUacAllowed("Comments.Delete"));

            // The item menu is a resource rather than part of the visual tree, so its entries are
            // looked up by name with LogicalTreeHelper.
            var contextMenu = (this.Resources["ItemContextMenu"] as ContextMenu);
            (LogicalTreeHelper.FindLogicalNode(contextMenu, "menuItemDelete") as MenuItem).SetVisibility(Impl.Instance.IsUacAllowed("Comments.Delete"));
            (LogicalTreeHelper.FindLogicalNode(contextMenu, "menuItemMove") as MenuItem).SetVisibility(Impl.Instance.IsUacAllowed("Comments.Change"));
            (LogicalTreeHelper.FindLogicalNode(contextMenu, "menuItemCopy") as MenuItem).SetVisibility(Impl.Instance.IsUacAllowed("Comments.Create"));

            // Get UACs for FilterContextMenu
            var filterContextMenu = (this.Resources["statusFilterMenu"] as ContextMenu);
            // These four items are cached because UpdateCommentList reads their check state on
            // every refresh; the refresh at the end of Initialize depends on them being set here.
            this.menuItemStateNew = LogicalTreeHelper.FindLogicalNode(filterContextMenu, "menuItemStateNew") as MenuItem;
            this.menuItemStateInProgress = LogicalTreeHelper.FindLogicalNode(filterContextMenu, "menuItemStateInProgress") as MenuItem;
            this.menuItemStateRejected = LogicalTreeHelper.FindLogicalNode(filterContextMenu, "menuItemStateRejected") as MenuItem;
            this.menuItemStateAccepted = LogicalTreeHelper.FindLogicalNode(filterContextMenu, "menuItemStateAccepted") as MenuItem;

            this.UpdateGroupList();
            this.UpdateCommentList();

            this.isInitialized = true;
        }

        /// <summary>
        /// Only a change to a note's group can alter the group choices, so other property changes
        /// leave the combo box alone.
        /// </summary>
        private void CommentLayer_ItemPropertyChanged(LayerObject o, string propertyName)
        {
            if (propertyName.Equals("Group"))
            {
                this.UpdateGroupList();
            }
        }

        /// <summary>
        /// Adding or removing notes can add or drop groups and change which notes pass the filters,
        /// so both lists are rebuilt.
        /// </summary>
        private void CommentLayer_ItemsChanged(ILayer layer)
        {
            this.UpdateGroupList();
            this.UpdateCommentList();
        }


        /// <summary>
        /// Rebuilds the group combo box from the distinct groups of all notes, with an empty entry
        /// that stands for no group filter.
        /// </summary>
        private void UpdateGroupList()
        {
            this.Dispatcher.Invoke(() =>
            {
                var gruppennamen = new List<string> { string.Empty };
                // Union also drops duplicates, so groups "B", "A", "B" give the list "", "B", "A",
                // which Sort turns into "", "A", "B" with the empty entry first.
                gruppennamen = gruppennamen.Union(Impl.Instance.Resources.GetAll<Note>().Select(c => c.Group).Distinct()).ToList();
                gruppennamen.Sort();
                this.cmbGroupName.ItemsSource = gruppennamen;
            });
        }

        /// <summary>
        /// Rebuilds the visible list by applying the state, group and search filters in turn;
        /// Dispatcher.Invoke lets callers on other threads use it.
        /// </summary>
        public void UpdateCommentList()
        {
            this.Dispatcher.Invoke(() =>
            {
                var stateList = new List<LayerObjectEditState>();
                if ((bool)menuItemStateNew.IsChecked)
                {
                    stateList.Add(LayerObjectEditState.New);
                }
                if ((bool)menuItemStateInProgress.IsChecked)
                {
                    stateList.Add(LayerObjectEditState.Pending);
                }
                if ((bool)menuItemStateRejected.IsChecked)
                {
                    stateList.Add(LayerObjectEditState.Rejected);
                }
                if ((bool)menuItemStateAccepted.IsChecked)
                {
                    stateList.Add(LayerObjectEditState.Processed);
                }

                // When no state is ticked the filter is treated as off rather than as showing
                // nothing, so every edit state is allowed.
                if (stateList.Count == 0)
                {
                    stateList.AddRange(EnumExtensions.GetValues<LayerObjectEditState>());
                }

                var comments = Impl.Instance.Resources.GetAll<Note>().Where(c => stateList.Contains(c.EditState));
                // The empty group entry means no group filter; otherwise only notes whose group
                // matches exactly are kept, and notes without a group are excluded.
                if (!string.IsNullOrEmpty(cmbGroupName.SelectedItem.ToStringIfNotNull()))
                {
                    var cgroupName = cmbGroupName.SelectedItem.ToStringIfNotNull();
                    comments = comments.Where(c => c.Group != null && c.Group.Equals(cgroupName));
                }

                if (!string.IsNullOrEmpty(this.txtSearch.Text))
                {
                    // Search is case-insensitive, ignores surrounding spaces and treats ß as ss,
                    // so "Straße " becomes "strasse" and matches a description "STRASSE 5".
                    var searchTerm = this.txtSearch.Text.ToLower().Trim().Replace("ß", "ss");
                    comments = comments.Where(n => (n.Group != null && n.Group.ToLower().Trim().Replace("ß", "ss").Contains(searchTerm)) || (n.Description != null && n.Description.ToLower().Trim().Replace("ß", "ss").Contains(searchTerm)));
                }
                // Clearing ItemsSource first forces the list to rebind even when the filtered
                // result contains the same notes.
                this.list.ItemsSource = null;
                this.list.ItemsSource = comments.ToList();
            });
        }

        /// <summary>
        /// Handles a map-tool selection by showing only the first picked note in the list,
        /// replacing any multi-selection, and moving focus to the detail view.
        /// </summary>
        private void HandleCommentsSelected(object sender, ICollection<Note> comments)
        {
            try
            {
                Note c = comments.FirstOrDefault();
                this.list.SelectedItems.Clear();
                this.list.SelectedItem = c;
                if (c != null)
                {
                    this.list.ScrollIntoView(c);
                }
                this.commentUI.Focus();
            } catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen des Kommentars", ex);
            }
        }

        /// <summary>
        /// Gives a note created on the map the group currently chosen in the combo box, so the new
        /// note stays within the group filter, then selects it for editing.
        /// </summary>
        private void HandleCommentCreated(object sender, Note comment)
        {
            try
            {
                comment.Group = this.cmbGroupName.SelectedItem.ToStringIfNotNull();
                Impl.Instance.Resources.Add(comment);
                this.list.SelectedItem = comment;
                this.commentUI.Focus();
            } catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Hinzufügen des neuen Kommentars", ex);
            }
        }

        /// <summary>
        /// Deletes a note after a yes/no confirmation and returns true only when it was removed;
        /// declining or an error returns false to the calling tool.
        /// </summary>
        private bool HandleDeleteRequested(object sender, Note comment)
        {
            try
            {
                if (MessageBox.Show(string.Format("Sind Sie sicher, dass Sie den Kommentar\r\n{0}\r\nlöschen wollen?", comment), "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Impl.Instance.Resources.Delete(comment);
                    // Clearing the selection keeps the detail view and map highlight from pointing
                    // at a deleted note.
                    if (comment.Equals(this.list.SelectedItem))
                    {
                        this.list.SelectedItem = null;
                    }
                    return true;
                }
            } catch (Exception ex)
            {
                ExceptionXUI.Show(string.Format("Fehler beim Löschen des Kommentars '{0}'", comment), ex);
            }
            return false;
        }

        /// <summary>
        /// Starts a map tool that can only place new notes; each placed note goes through
        /// HandleCommentCreated.
        /// </summary>
        private void buttonNew_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The click radius from configuration sets how close a map click must be to hit a
                // note.
                var tool = new EditNoteToolArcGis("Notiz erstellen", Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius) { IsCreateEnabled = true };
                tool.ShowHint();
                tool.Created += HandleCommentCreated;
                this.mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Kommentar erstellen'", ex);
            }
        }

        private void buttonEdit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Enables all tool modes and gives the tool every note as a hit candidate, not
                // just the filtered ones shown in the list.
                var tool = new EditNoteToolArcGis("Notizen bearbeiten", Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius) { IsSelectEnabled = true, IsCreateEnabled = true, IsMoveEnabled = true, IsDeleteEnabled = true, Candidates = Impl.Instance.Resources.GetAll<Note>() };

                tool.ShowHint();
                tool.Created += HandleCommentCreated;
                tool.Selected += HandleCommentsSelected;
                tool.DeleteRequested += HandleDeleteRequested;
                this.mapHost.ActivateMapTool(tool, this);
            } 
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aufrufen des Dialogs zum erstellen neuer Kommentare.", ex);
            }
        }

        /// <summary>
        /// Saves the note being edited on its own first if it has no id yet, then saves the whole
        /// note collection in one batch.
        /// </summary>
        private void buttonSaveAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.commentUI.SelectedComment != null && !this.commentUI.SelectedComment.HasId)
                {
                    // Jump off from edit of new comment and save changes
                    Impl.Instance.Resources.Save(this.commentUI.SelectedComment);
                }
            
                Impl.Instance.Resources.SaveMany(Impl.Instance.Resources.GetAll<Note>());

            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern aller Kommentare", ex);
            }
        }

        /// <summary>
        /// Shows exactly the notes that pass the current filters on the map, since it passes the
        /// list's current items to the layer.
        /// </summary>
        private void buttonShowAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Impl.Instance.Resources.GetILayer<Note>().Activate(this.list.ItemsSource);
        }

        private void buttonShowNone_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Impl.Instance.Resources.GetILayer<Note>().Deactivate();
        }

        /// <summary>
        /// Removes all selected notes in one call after confirmation; with nothing selected no
        /// question is asked.
        /// </summary>
        private void buttonDelete_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.list.SelectedItems.Count >0 && MessageBox.Show("Sind Sie sicher, dass Sie die ausgewählten Kommentare löschen wollen?", "Ausgewählte Kommentare löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    var deletedComments = this.list.SelectedItems.Cast<Note>().ToList();
                    Impl.Instance.Resources.Delete(deletedComments);
                    // SelectedItem is the primary selection, which is one of the deleted notes
                    // when any are selected, so the detail view is cleared.
                    if(deletedComments.Contains(this.list.SelectedItem))
                    {
                        this.list.SelectedItem = null;
                    }
                }
            } catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Kommentare", ex);
            }
        }

        /// <summary>
        /// Opens the status filter menu below its button; ticking or unticking entries refreshes
        /// the list through menuItemState_CheckedChanged.
        /// </summary>
        private void buttonStatusFilter_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var cm = (this.Resources["statusFilterMenu"] as ContextMenu);
            if (cm != null)
            {
                cm.PlacementTarget = this.buttonStatusFilter;
                cm.Placement = PlacementMode.Bottom;
                cm.IsOpen = true;
            }
        }

        #region Event Handler for ContextMenu
        /// <summary>
        /// Adds a copy of the selected note, built with the Note copy constructor, to the shared
        /// notes.
        /// </summary>
        private void menuItemCopy_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                if (this.list.SelectedItem != null)
                {
                    var c = new Note((Note)this.list.SelectedItem);
                    Impl.Instance.Resources.Add(c);
                }
            } catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen eines Kommentars", ex);
            }
        }

        private void menuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.list.SelectedItem != null)
                {
                    // Reuses the same confirmation and selection clearing as deletes requested by
                    // a map tool.
                    HandleDeleteRequested(sender, this.list.SelectedItem as Note);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen eines Kommentars", ex);
            }

        }

        private void menuItemShowOptimal_Click(object sender, RoutedEventArgs e)
        {
            if (this.list.SelectedItem != null)
            {
                // Centres the map on the selected note; F3 in HandleHotKey does the same.
                this.mapHost.JumpToPlace(((Note)this.list.SelectedItem).Position);
            }
        }

        /// <summary>
        /// Moves one selected note: any active tool is switched off, and a move-only tool starts
        /// with that note already selected.
        /// </summary>
        private void menuItemMove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.list.SelectedItem != null)
                {
                    this.mapHost.DeactivateMapTool(this.mapHost.CurrentMapToolArcGis);
                    var comment = (Note)this.list.SelectedItem;
                    var tool = new EditNoteToolArcGis("Notizen verschieben", Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius) { IsMoveEnabled = true }; ;
                    tool.SelectedObjects = new LinkedList<Note>(new[] { comment });
                    tool.ShowHint();
                    // The tool deactivates itself after the first move, so each menu use moves the
                    // note once.
                    tool.Moved += delegate (object s, ICollection<Note> data)
                    {
                        this.mapHost.DeactivateMapTool(tool);
                    };
                    this.mapHost.ActivateMapTool(tool, this);
                }
                else
                {
                    MessageBox.Show("Bitte wählen Sie ein Kommentar zum verschieben aus!", "Kein Kommentar ausgewählt", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Verschieben des Kommentars", ex);
            }
        }

        /// <summary>
        /// These state handlers change the selected note directly; the layer's property events then
        /// feed the change back into the lists.
        /// </summary>
        private void menuItemEditStateRejected_Click(object sender, RoutedEventArgs e)
        {
            ((Note)this.list.SelectedItem).EditState = LayerObjectEditState.Rejected;
        }

        private void menuItemEditStatePending_Click(object sender, RoutedEventArgs e)
        {
            ((Note)this.list.SelectedItem).EditState = LayerObjectEditState.Pending;
        }

        /// <summary>
        /// Marks the note as processed and, when the configuration allows or the user agrees,
        /// stamps the processed date with the current local time.
        /// </summary>
        private void menuItemEditStateProcessed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((Note)this.list.SelectedItem).EditState = LayerObjectEditState.Processed;
                // When automatic dating is configured the question is skipped entirely because the
                // first condition already decides.
                if (PrisatraLibraryConfiguration.Instance.Notes.AutoSetProcessedDate || MessageBox.Show("Wollen Sie das Datum 'Erledigt am' jetzt aktualisieren?", "Frage", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ((Note)this.list.SelectedItem).ProcessedDate = DateTime.Now;
                }
            } catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Ändern des Notizstatus auf 'Erledigt'", ex);
            }

        }

        private void menuItemEditStateNew_Click(object sender, RoutedEventArgs e)
        {
            ((Note)this.list.SelectedItem).EditState = LayerObjectEditState.New;
        }

        #endregion

        #region Implementation of IHotKeyHandler

        /// <summary>
        /// F3 is the only key handled; it centres the map on the selected note and ignores the key
        /// when nothing is selected.
        /// </summary>
        public void HandleHotKey(Key key)
        {
            if (this.list.SelectedItem != null && key == Key.F3)
            {
                this.mapHost.JumpToPlace(((Note)this.list.SelectedItem).Position);
            }
        }

        #endregion

        private void menuItemState_CheckedChanged(object sender, RoutedEventArgs e)
        {
            this.UpdateCommentList();
        }

        private void cmbGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.UpdateCommentList();
            } catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen der Gruppe", ex);
            }
        }

        /// <summary>
        /// Shows the primary selection in the detail view and highlights every selected note in
        /// black on the map, with this panel as the highlight owner.
        /// </summary>
        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.commentUI.SelectedComment = this.list.SelectedItem as Note;
                Impl.Instance.RenderingService.SetHighlightedPoints(this, this.list.SelectedItems.Cast<Note>().ToList(), Color.Black, null, null);
            } catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen des Kommentars", ex);
            }
        }

        /// <summary>
        /// Runs each search through the same filter path as the state and group filters.
        /// </summary>
        private void txtSearch_SearchStart()
        {
            try
            {
                this.UpdateCommentList();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Filtern der Notizen", ex);
            }
        }

        /// <summary>
        /// Writes only the selected notes to a CSV or XLSX file chosen by the user.
        /// </summary>
        private void menuItemExportXlsx_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The thrown error is caught below and shown through ExceptionXUI, so an empty
                // selection ends the export with a message.
                if (this.list.SelectedItems.Count == 0)
                {
                    throw new UserErrorException("Sie müssen mindestens eine Notiz auswählen!");
                }
                var sfd = new SaveFileDialog() { Filter = "CSV-Datei|*.csv|XLSX-Datei|*.xlsx" , FileName = "Notizen", AddExtension = true};
                if (sfd.ShowDialog().GetValueOrDefault())
                {
                    var exporter = new NotesSerializer();
                    exporter.Write(this.list.SelectedItems.Cast<Note>(), sfd.FileName);
                }
            } catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Notizen als Excel-Datei", ex);
            }
        }

        /// <summary>
        /// The export and import buttons open their own context menus, whose items hold the actual
        /// actions.
        /// </summary>
        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.buttonExport.ContextMenu.IsOpen = true;
            } catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Menüs 'Exportfunktionen'", ex);
            }
        }

        private void buttonImport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.buttonImport.ContextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Imports the chosen Excel files through the web service one after another on a background
        /// thread and saves each file's notes on the UI thread.
        /// </summary>
        private void menuItemImportTortaTix_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ofd = new OpenFileDialog { Multiselect= true, Filter = "Excel-Datei|*.xlsx" };
                if(ofd.ShowDialog().GetValueOrDefault())
                {
                    var filenames = ofd.FileNames;
                    // The thread starts and the method returns before the files are processed, so
                    // the thread catches its own errors and shows them through the dispatcher.
                    new Thread(() =>
                    {
                        try
                        {
                            // The try block wraps the whole loop, so the first failing file stops
                            // all remaining files while notes from earlier files stay saved.
                            foreach (string filename in filenames)
                            {
                                var importedNotes = new zalnetec.awm.WebService.AwmWebService().ImportTortaTixNotes(filename);
                                Dispatcher.Invoke(() =>
                                {
                                    // Saving runs through the dispatcher so layer change events
                                    // and the list refresh they trigger happen on the UI thread.
                                    Impl.Instance.Resources.SaveMany(importedNotes);
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                ExceptionXUI.Show("Fehler beim Importieren der TortaTix-Notizen", ex);
                            });
                        }

                    }).Start();
                    
                    
                }
            } catch (Exception ex)
            {
                // Only errors from opening the dialog or starting the thread reach this handler;
                // errors inside the thread are shown by the thread itself.
                ExceptionXUI.Show("Fehler beim Importieren der TortaTix-Notizen", ex);
            }
        }
    }
}
