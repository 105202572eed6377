/*
 * Reads and writes key/value entries in an XML configuration file. Entries go either under
 * appSettings, with keys qualified by the section name, or under a custom section named by a
 * slash-separated path. Every public operation leads to LoadSectionNode, which reloads the file
 * and builds any missing configuration root, section declaration and section element before
 * returning the target node. Writes change that in-memory document and save it to ConfigFilePath,
 * or to the app domain's configuration file when that path is null or empty. Values are stored as
 * add elements with key and value attributes, and several entries may share one key.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Xml;

namespace NativeInterop {
    internal class ConfigurationStore {
        private string sectionName;
        private bool useAppSettings;
        private string configFilePath;
        /// <summary>
        /// Written into the type attribute of the section declaration only when
        /// EnsureConfigStructure creates that declaration. An existing declaration keeps its type
        /// even if this is changed later.
        /// </summary>
        private System.Type sectionHandlerType = typeof(NameValueSectionHandler);

        public ConfigurationStore(
            string sectionName) {
            this.sectionName = sectionName;
        }

        public string SectionName {
            get { return this.sectionName; }
        }

        protected System.Type SectionHandlerType {
            get { return this.sectionHandlerType; }
            set { this.sectionHandlerType = value; }
        }

        /// <summary>
        /// When true, entries go under the shared appSettings element instead of a custom section,
        /// and no section declaration is written.
        /// </summary>
        public bool UseAppSettings {
            get { return this.useAppSettings; }
            set { this.useAppSettings = value; }
        }

        /// <summary>
        /// When null or empty, both loading and saving fall back to the app domain's configuration
        /// file.
        /// </summary>
        public string ConfigFilePath {
            get { return this.configFilePath; }
            set { this.configFilePath = value; }
        }

        /// <summary>
        /// Collects the value attribute of every add element whose key matches, in document order.
        /// Matching entries without a value attribute are skipped. The result is an empty array,
        /// not null, when nothing matches or the file does not exist.
        /// </summary>
        public virtual string[] GetValues(
            string key) {
            XmlNode section = this.LoadSectionNode();
            var values = new ArrayList();
            // Every method qualifies the key in the same way, so reads, writes and deletes address
            // the same entries. In section mode the key is used unchanged.
            string qualifiedKey = this.UseAppSettings ?
                AppSettingsHelper.QualifySettingKey(key, this.SectionName)
                : key;
            foreach (XmlNode entry in section.SelectNodes(
                string.Format(System.Globalization.CultureInfo.
                              InvariantCulture,
                              "add[ @key = '{0}']",
                              qualifiedKey))) {
                if (entry.Attributes["value"] != null)
                    values.Add(entry.Attributes["value"].InnerText);
            }
            return values.ToArray(typeof(string)) as string[];
        }

        /// <summary>
        /// Returns the first matching value in document order, or null when the key has no usable
        /// entry.
        /// </summary>
        public virtual string GetValue(
            string key) {
            string[] values = this.GetValues(
                key);
            if (values != null && values.Length != 0) return values[0];
            return null;
        }

        /// <summary>
        /// Removes every entry for the key, then appends one entry per value. The file is saved
        /// once for the delete and once more for each added value. A null array leaves the key with
        /// no entries.
        /// </summary>
        public virtual void SetValues(
            string key,
            string[] values) {
            this.DeleteValues(
                key);
            this.AddValues(
                key,
                values);
        }

        /// <summary>
        /// A null value removes every entry for the key. Otherwise the first matching add element
        /// is updated in place, and any later duplicates are left as they are.
        /// </summary>
        public virtual void SetValue(
            string key,
            string value) {
            if (value == null) {
                this.DeleteValues(
                    key);
                return;
            }
            string qualifiedKey = this.UseAppSettings ?
                AppSettingsHelper.QualifySettingKey(key, this.SectionName)
                : key;
            XmlNode section = this.LoadSectionNode();
            XmlNode entry = section.SelectSingleNode(
                String.Format("add[ @key = '{0}' ]", qualifiedKey));
            XmlAttribute attribute = null;
            if (entry == null) {
                entry = section.OwnerDocument.CreateElement("add");
                attribute = section.OwnerDocument.CreateAttribute("key");
                attribute.Value = qualifiedKey;
                entry.Attributes.Append(attribute);
                section.AppendChild(entry);
            }
            // An existing entry may lack a value attribute, so one is created before the
            // assignment.
            attribute = entry.Attributes["value"];
            if (attribute == null) {
                attribute = section.OwnerDocument.CreateAttribute("value");
                entry.Attributes.Append(attribute);
            }
            attribute.Value = value;
            // The save path is resolved the same way as in LoadSectionNode, so the file is written
            // back to where it was read from.
            section.OwnerDocument.Save(
                this.ConfigFilePath == null ||
                    this.ConfigFilePath.Length == 0 ?
                    AppDomain.CurrentDomain.SetupInformation.ConfigurationFile :
                    this.ConfigFilePath);
        }

        /// <summary>
        /// Always appends a new add element, even when the key already exists. Two calls with "x"
        /// then "y" leave two entries, and GetValues returns both in that order. A null value
        /// returns before the file is loaded.
        /// </summary>
        public virtual void AddValue(
            string key,
            string value) {
            if (value == null) return;
            string qualifiedKey = this.UseAppSettings ?
                AppSettingsHelper.QualifySettingKey(key, this.SectionName)
                : key;
            XmlNode section = this.LoadSectionNode();
            XmlNode entry = section.OwnerDocument.CreateElement("add");
            XmlAttribute attribute = null;
            attribute = section.OwnerDocument.CreateAttribute("key");
            attribute.Value = qualifiedKey;
            entry.Attributes.Append(attribute);
            section.AppendChild(entry);
            attribute = section.OwnerDocument.CreateAttribute("value");
            attribute.Value = value;
            entry.Attributes.Append(attribute);
            section.OwnerDocument.Save(
                this.ConfigFilePath == null ||
                    this.ConfigFilePath.Length == 0 ?
                    AppDomain.CurrentDomain.SetupInformation.ConfigurationFile :
                    this.ConfigFilePath);
        }

        /// <summary>
        /// Each value goes through AddValue, so every non-null value is saved separately and null
        /// values are skipped.
        /// </summary>
        public virtual void AddValues(
            string key,
            string[] values) {
            if (values == null) return;
            foreach (string value in values) {
                this.AddValue(
                    key, value);
            }
        }

        public virtual void DeleteValues(
            string key) {
            string qualifiedKey = this.UseAppSettings ?
                AppSettingsHelper.QualifySettingKey(key, this.SectionName)
                : key;
            XmlNode section = this.LoadSectionNode();
            XmlNodeList matches = section.SelectNodes(
                String.Format("add[ @key = '{0}' ]", qualifiedKey));
            // Matches are removed from last to first, so each index still refers to a node that
            // has not been removed yet. The file is saved even when nothing matched.
            for (int i = matches.Count - 1; i >= 0; i--) {
                section.RemoveChild(matches[i]);
            }
            section.OwnerDocument.Save(
                this.ConfigFilePath == null ||
                    this.ConfigFilePath.Length == 0 ?
                    AppDomain.CurrentDomain.SetupInformation.ConfigurationFile :
                    this.ConfigFilePath);
        }

        /// <summary>
        /// Adds a remove element for the key at the front of the section, so it comes before any
        /// add elements. It returns without saving when a remove element for that key already
        /// exists.
        /// </summary>
        public virtual void AddRemoveDirective(
            string key) {
            string qualifiedKey = this.UseAppSettings ?
                AppSettingsHelper.QualifySettingKey(key, this.SectionName)
                : key;
            XmlNode section = this.LoadSectionNode();
            XmlNode entry = section.SelectSingleNode(String.Format(
                "remove[ @key = '{0}' ]", qualifiedKey));
            XmlAttribute attribute = null;
            if (entry != null) return;
            entry = section.OwnerDocument.CreateElement("remove");
            attribute = section.OwnerDocument.CreateAttribute("key");
            attribute.Value = qualifiedKey;
            entry.Attributes.Append(attribute);
            section.InsertBefore(entry, section.FirstChild);
            section.OwnerDocument.Save(
                this.ConfigFilePath == null ||
                    this.ConfigFilePath.Length == 0 ?
                    AppDomain.CurrentDomain.SetupInformation.ConfigurationFile :
                    this.ConfigFilePath);
        }

        /// <summary>
        /// A missing file yields an empty document, which EnsureConfigStructure fills in. Nothing
        /// is saved here, so the file is only created or changed by a later write.
        /// </summary>
        protected XmlNode LoadSectionNode() {
            XmlDocument document = new XmlDocument();
            string path = this.ConfigFilePath == null ||
                this.ConfigFilePath.Length == 0 ?
                AppDomain.CurrentDomain.SetupInformation.ConfigurationFile :
                this.ConfigFilePath;
            if (File.Exists(path)) document.Load(path);
            this.EnsureConfigStructure(document);
            return this.GetSectionNode(document);
        }

        protected XmlNode GetSectionNode(
            XmlDocument document) {
            XmlNode node = null;
            XmlNode parent = null;
            // The parts are used only in section mode. For example, "a/b/c" selects
            // configuration/a/b/c, and any missing level is created as a nested element.
            string[] parts = this.SectionName.Split('/');
            parent = document.
                SelectSingleNode("/configuration");
            if (this.UseAppSettings) {
                // EnsureConfigStructure has already run on this document, so this lookup normally
                // finds the element it placed.
                node = parent.SelectSingleNode("appSettings");
                if (node == null) {
                    node = document.
                        CreateElement("appSettings");
                    // appSettings goes right after configSections, or at the front when there
                    // is none, so that configSections stays the first child.
                    parent.InsertAfter(node, parent.SelectSingleNode("configSections"));
                }
                return node;
            }
            foreach (string part in parts) {
                node = parent.SelectSingleNode(part);
                if (node == null) {
                    node = document.CreateElement(part);
                    parent.AppendChild(node);
                }
                parent = node;
            }
            return parent;
        }

        /// <summary>
        /// Makes sure the document has a configuration root and, in section mode, a declaration for
        /// the section. For "a/b/c" the declaration is
        /// configSections/sectionGroup[name=a]/sectionGroup[name=b]/section[name=c] with the
        /// handler type. Existing elements are reused rather than duplicated.
        /// </summary>
        protected virtual void EnsureConfigStructure(
            XmlDocument document) {
            XmlNode node = null;
            XmlNode container = null;
            XmlAttribute attribute = null;
            string name = this.SectionName;
            node = document.
                SelectSingleNode("/configuration");
            if (node == null) {
                node = document.
                    CreateElement("configuration");
                document.AppendChild(node);
            }
            if (this.UseAppSettings) {
                container = node.SelectSingleNode("appSettings");
                if (container == null) {
                    container = document.
                        CreateElement("appSettings");
                    // When configSections is missing the reference node is null, and InsertAfter
                    // then puts appSettings at the front, the same placement GetSectionNode uses.
                    node.InsertAfter(container, node.SelectSingleNode("configSections"));
                }
                return;
            }
            container = node.SelectSingleNode("configSections");
            if (container == null) {
                container = document.
                    CreateElement("configSections");
                // configSections is inserted as the first child. If the root has no children,
                // FirstChild is null and InsertBefore appends the element.
                node.InsertBefore(container, node.FirstChild);
            }
            // Without a slash, the section is declared directly under configSections under its
            // full name.
            if (this.SectionName.IndexOf('/') > -1) {
                string[] parts = this.SectionName.Split('/');
                for (int i = 0; i < parts.Length - 1; i++) {
                    string groupName = parts[i];
                    node = container.SelectSingleNode(
                        string.Format("sectionGroup[ @name = '{0}' ]", groupName));
                    if (node == null) {
                        node = document.
                            CreateElement("sectionGroup");
                        attribute = document.
                            CreateAttribute("name");
                        attribute.Value = groupName;
                        node.Attributes.Append(attribute);
                        container.AppendChild(node);
                    }
                    container = node;
                }
                // Only the last path part names the section element, and the earlier parts became
                // section groups.
                name = parts[parts.Length - 1];
            }
            node = container.SelectSingleNode(
                string.Format("section[ @name = '{0}' ]", name));
            if (node == null) {
                node = document.
                    CreateElement("section");
                attribute = document.CreateAttribute("name");
                attribute.Value = name;
                node.Attributes.Append(attribute);
                attribute = document.CreateAttribute("type");
                Type handlerType = this.SectionHandlerType;
                // The type is written as the handler's full type name, a comma, then the full
                // assembly name.
                attribute.Value = String.Format("{0},{1}",
                    handlerType.FullName, handlerType.Assembly.FullName);
                node.Attributes.Append(attribute);
                container.AppendChild(node);
            }
        }
    }
}
