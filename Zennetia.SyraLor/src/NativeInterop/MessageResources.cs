namespace NativeInterop {
    using System;

    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    internal sealed class MessageResources
{
        private string _assemblyName;
        private System.Reflection.Assembly _assembly;
        private System.Collections.Hashtable _resourceSets = new System.Collections.Hashtable();
        public MessageResources(string assemblyName)
        {
            _assemblyName = assemblyName;
        }
        private static System.Collections.Hashtable _instances = new System.Collections.Hashtable();
        private static System.Collections.Hashtable _resourceOrigins = new System.Collections.Hashtable();
        public string AssemblyName
        {
            get
            {
                return _assemblyName;
            }
        }
        private System.Reflection.Assembly ResourceAssembly
        {
            get
            {
                if ((_assembly == null))
                {
                    _assembly = System.Reflection.Assembly.Load(AssemblyName);
                }
                return _assembly;
            }
        }
        public static MessageResources Current
        {
            get
            {
                System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(1, false);
                return GetInstance(trace.GetFrame(0).GetMethod().DeclaringType.Assembly);
            }
        }
        public static MessageResources Caller
        {
            get
            {
                System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(2, false);
                return GetInstance(trace.GetFrame(0).GetMethod().DeclaringType.Assembly);
            }
        }
        public static MessageResources GetInstance(string assemblyName)
        {
            MessageResources instance = null;
            if ((_instances[assemblyName] == null))
            {
                lock (typeof(MessageResources))
                {
                    if ((_instances[assemblyName] == null))
                    {
                        instance = new MessageResources(assemblyName);
                        _instances[assemblyName] = instance;
                    }
                }
            }
            if ((instance == null))
            {
                instance = (_instances[assemblyName] as MessageResources);
            }
            return instance;
        }
        public static MessageResources GetInstance(System.Reflection.Assembly assembly)
        {
            MessageResources instance = GetInstance(assembly.FullName);
            if ((instance._assembly == null))
            {
                instance._assembly = assembly;
            }
            return instance;
        }
        public void LocalizeMenu(System.Windows.Forms.Menu menu, bool inherit, System.Globalization.CultureInfo culture)
        {
            if ((menu == null))
            {
                throw new System.ArgumentNullException("menu");
            }
            LocalizeMenuItems(menu.MenuItems, inherit, culture);
        }
        private void LocalizeMenuItems(System.Windows.Forms.Menu.MenuItemCollection items, bool inherit, System.Globalization.CultureInfo culture)
        {
            foreach (System.Windows.Forms.MenuItem item in items)
            {
                if (((item.Text != null) && item.Text.StartsWith("#")))
                {
                    item.Text = GetString(item.Text.Substring(1), inherit, false, culture);
                }
                if (item.IsParent)
                {
                    LocalizeMenuItems(item.MenuItems, inherit, culture);
                }
            }
        }
        public void LocalizeControl(System.Windows.Forms.Control control, bool inherit, System.Globalization.CultureInfo culture)
        {
            if ((control == null))
            {
                throw new System.ArgumentNullException("control");
            }
            if ((culture == null))
            {
                culture = System.Globalization.CultureInfo.CurrentUICulture;
            }
            if (((control.Text != null) && control.Text.StartsWith("#")))
            {
                string key = control.Text.Substring(1);
                control.Text = GetString(key, inherit, false, culture);
                if ((control.Text == key))
                {
                    control.Text = ("#" + key);
                }
            }
            if (control.HasChildren)
            {
                foreach (System.Windows.Forms.Control child in control.Controls)
                {
                    LocalizeControl(child, inherit, culture);
                }
            }
            if ((control.ContextMenu != null))
            {
                LocalizeMenu(control.ContextMenu, inherit, culture);
            }
            if ((control is System.Windows.Forms.Form))
            {
                System.Windows.Forms.Form form = (control as System.Windows.Forms.Form);
                if ((form.Menu != null))
                {
                    LocalizeMenu(form.Menu, inherit, culture);
                }
            }
            if ((control is System.Windows.Forms.ListView))
            {
                foreach (System.Windows.Forms.ColumnHeader column in ((System.Windows.Forms.ListView)(control)).Columns)
                {
                    LocalizeObject(column, inherit, culture);
                }
            }
            else
            {
                if ((control is System.Windows.Forms.ToolBar))
                {
                    foreach (System.Windows.Forms.ToolBarButton button in ((System.Windows.Forms.ToolBar)(control)).Buttons)
                    {
                        LocalizeObject(button, inherit, culture);
                    }
                }
                else
                {
                    if ((control is System.Windows.Forms.StatusBar))
                    {
                        foreach (System.Windows.Forms.StatusBarPanel panel in ((System.Windows.Forms.StatusBar)(control)).Panels)
                        {
                            LocalizeObject(panel, inherit, culture);
                        }
                    }
                }
            }
        }
        public void LocalizeControl(System.Windows.Forms.Control control)
        {
            ResourceLocationAttribute location = (System.Attribute.GetCustomAttribute(ResourceAssembly, typeof(ResourceLocationAttribute), true) as ResourceLocationAttribute);
            bool inherit = false;
            if ((location != null))
            {
                inherit = location.Inherit;
            }
            LocalizeControl(control, inherit, null);
        }
        public void LocalizeObject(object target, bool inherit, System.Globalization.CultureInfo culture)
        {
            System.Collections.Stack visited = new System.Collections.Stack();
            LocalizeObject(target, inherit, culture, visited);
        }
        private void LocalizeObject(object target, bool inherit, System.Globalization.CultureInfo culture, System.Collections.Stack visited)
        {
            System.ComponentModel.PropertyDescriptorCollection properties = System.ComponentModel.TypeDescriptor.GetProperties(target);
            foreach (System.ComponentModel.PropertyDescriptor property in properties)
            {
                if (property.IsLocalizable)
                {
                    if (((property.PropertyType == typeof(string)) && (property.IsReadOnly == false)))
                    {
                        string text = (property.GetValue(target) as string);
                        if (((text != null) && text.StartsWith("#")))
                        {
                            property.SetValue(target, GetString(text.Substring(1), inherit, false, culture));
                        }
                    }
                    else
                    {
                        if (typeof(System.Collections.ICollection).IsAssignableFrom(property.PropertyType))
                        {
                            visited.Push(target);
                            System.Collections.ICollection collection = (property.GetValue(target) as System.Collections.ICollection);
                            if ((collection != null))
                            {
                                foreach (object element in collection)
                                {
                                    if ((visited.Contains(element) == false))
                                    {
                                        LocalizeObject(element, inherit, culture, visited);
                                    }
                                }
                            }
                            visited.Pop();
                        }
                    }
                }
            }
        }
        public string GetString(string name, bool inherit, bool throwOnMissing, System.Globalization.CultureInfo culture)
        {
            string result = null;
            if ((culture == null))
            {
                culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            }
            if (((inherit == true) 
                        && (result == null)))
            {
                System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(1, false);
                System.Collections.ArrayList checkedNames = new System.Collections.ArrayList(trace.FrameCount);
                for (int i = 0; (i < trace.FrameCount); i++)
                {
                    try
                    {
                        System.Diagnostics.StackFrame frame = trace.GetFrame(i);
                        if ((frame == null))
                        {
                            continue;
                        }
                        System.Reflection.MethodBase method = frame.GetMethod();
                        if ((method == null))
                        {
                            continue;
                        }
                        if ((method.DeclaringType == null))
                        {
                            continue;
                        }
                        System.Reflection.Assembly callerAssembly = method.DeclaringType.Assembly;
                        if (((callerAssembly != ResourceAssembly) 
                                    && (checkedNames.Contains(callerAssembly.GetName().Name) == false) 
                                    && (callerAssembly.FullName.StartsWith("System") == false) 
                                    && (callerAssembly.FullName.StartsWith("mscorlib") == false)))
                        {
                            checkedNames.Add(callerAssembly.GetName().Name);
                            result = GetResourceString(name, callerAssembly, culture);
                            if ((result != null))
                            {
                                _resourceOrigins[(ResourceAssembly.FullName + ("." + culture.Name))] = callerAssembly.FullName;
                                return result;
                            }
                        }
                    }
                    catch (System.Resources.MissingManifestResourceException)
                    {
                    }
                }
            }
            if ((result == null))
            {
                try
                {
                    result = GetResourceString(name, ResourceAssembly, culture);
                    _resourceOrigins[(ResourceAssembly.FullName + ("." + culture.Name))] = ResourceAssembly.FullName;
                }
                catch (System.Resources.MissingManifestResourceException)
                {
                }
            }
            if ((result != null))
            {
                return result;
            }
            if ((throwOnMissing == true))
            {
                if ((name != "E_MissingResource"))
                {
                    throw new System.Resources.MissingManifestResourceException(GetFormattedString(true, false, culture, "E_MissingResource", name));
                }
                throw new System.Resources.MissingManifestResourceException(("Missing resource " + name));
            }
            return name;
        }
        private string GetResourceString(string name, System.Reflection.Assembly assembly, System.Globalization.CultureInfo culture)
        {
            if ((assembly is System.Reflection.Emit.AssemblyBuilder))
            {
                return null;
            }
            string cacheKey = (assembly.FullName + ("." + culture.Name));
            System.Resources.ResourceSet resourceSet = (System.Resources.ResourceSet)(_resourceSets[cacheKey]);
            if ((resourceSet == null))
            {
                ResourceLocationAttribute location = (System.Attribute.GetCustomAttribute(assembly, typeof(ResourceLocationAttribute), true) as ResourceLocationAttribute);
                string resourceName = null;
                if (((location == null) 
                            || ((((location.ResourceName == null) 
                                        || (location.ResourceName.Length == 0)) 
                                        && ((location.BaseResourceName == null) 
                                        || (location.BaseResourceName.Length == 0))) == true)))
                {
                    resourceName = (assembly.GetName().Name + (".Resources." + ResourceAssembly.GetName().Name));
                }
                else
                {
                    if ((location.ResourceName != null))
                    {
                        resourceName = location.ResourceName;
                    }
                    else
                    {
                        resourceName = (location.BaseResourceName + ("." + ResourceAssembly.GetName().Name));
                    }
                }
                System.IO.Stream stream = null;
                for (System.Globalization.CultureInfo specific = culture; ((stream == null) && (specific.Name.Length != 0)); specific = specific.Parent)
                {
                    try
                    {
                        stream = assembly.GetSatelliteAssembly(specific).GetManifestResourceStream((resourceName + ("." + (specific.Name + ".resources"))));
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
                if ((stream == null))
                {
                    stream = assembly.GetManifestResourceStream((resourceName + ".resources"));
                }
                if ((stream == null))
                {
                    return null;
                }
                try
                {
                    resourceSet = new System.Resources.ResourceSet(stream);
                }
                finally
                {
                    if ((stream != null))
                    {
                        ((System.IDisposable)(stream)).Dispose();
                    }
                }
                _resourceSets[cacheKey] = resourceSet;
            }
            try
            {
                return resourceSet.GetString(name);
            }
            catch
            {
            }
            return null;
        }
        public string GetString(string name, bool inherit, bool throwOnMissing)
        {
            return GetString(name, inherit, throwOnMissing, null);
        }
        public string GetString(string name, bool inherit)
        {
            return GetString(name, inherit, false, null);
        }
        /// <summary>
        /// The resource text formatted with <paramref name="args"/>; the name itself when there
        /// is no such resource.
        /// </summary>
        public string GetString(string name, params object[] args)
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, GetString(name) ?? name, args);
        }
        public string GetString(string name)
        {
            ResourceLocationAttribute location = (System.Attribute.GetCustomAttribute(ResourceAssembly, typeof(ResourceLocationAttribute), true) as ResourceLocationAttribute);
            bool inherit = false;
            if ((location != null))
            {
                inherit = location.Inherit;
            }
            return GetString(name, inherit, false, null);
        }
        public string GetFormattedString(bool inherit, bool throwOnMissing, System.Globalization.CultureInfo culture, string name, params object[] args)
        {
            string format = GetString(name, inherit, throwOnMissing, culture);
            if ((format != null))
            {
                return string.Format(culture == null ? System.Globalization.CultureInfo.CurrentUICulture : culture, format, args);
            }
            return name;
        }
        public string GetFormattedString(bool inherit, bool throwOnMissing, string name, params object[] args)
        {
            return GetFormattedString(inherit, throwOnMissing, null, name, args);
        }
        public string GetFormattedString(bool inherit, string name, params object[] args)
        {
            return GetFormattedString(inherit, false, null, name, args);
        }
        public string GetFormattedString(string name, params object[] args)
        {
            ResourceLocationAttribute location = (System.Attribute.GetCustomAttribute(ResourceAssembly, typeof(ResourceLocationAttribute), true) as ResourceLocationAttribute);
            bool inherit = false;
            if ((location != null))
            {
                inherit = location.Inherit;
            }
            return GetFormattedString(inherit, false, null, name, args);
        }
    }
    
    [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple=false)]
    internal sealed class ResourceLocationAttribute : System.Attribute {
        private string _resourceName;
        private string _baseResourceName;
        private bool _inherit;
        public ResourceLocationAttribute() {
        }
        public string ResourceName {
            get {
                return _resourceName;
            }
            set {
                _resourceName = value;
            }
        }
        public string BaseResourceName {
            get {
                return _baseResourceName;
            }
            set {
                _baseResourceName = value;
            }
        }
        public bool Inherit { 
            get {
                return _inherit;
            } 
            set {
                _inherit = value;
            }
        }
    }

    internal class SettingsSectionHandler : System.Configuration.IConfigurationSectionHandler
    {

        public SettingsSectionHandler()
        {
        }

        public object Create(object parent, object configContext, System.Xml.XmlNode section)
        {
            SettingsSectionHandler.ConfigCollection settings = null;

            if (parent is SettingsSectionHandler.ConfigCollection)
            {
                settings = new SettingsSectionHandler.ConfigCollection(parent as SettingsSectionHandler.ConfigCollection);
            }
            else
            {
                settings = new SettingsSectionHandler.ConfigCollection();
            }

            foreach (System.Xml.XmlNode node in section.ChildNodes)
            {
                switch (node.Name)
                {
                    case "add":
                        if (node.Attributes["key"] == null)
                        {
                            throw new System.Configuration.ConfigurationErrorsException(NativeInterop.MessageResources.Current.GetString("E_CONFIG_MissingKeyAttribute"), node);
                        }

                        if (node.Attributes["value"] == null)
                        {
                            throw new System.Configuration.ConfigurationErrorsException(NativeInterop.MessageResources.Current.GetString("E_CONFIG_MissingKeyAttribute"), node);
                        }

                        settings.Add(node.Attributes["key"].InnerText, node.Attributes["value"].InnerText);
                        break;
                    case "remove":
                        if (node.Attributes["key"] == null)
                        {
                            throw new System.Configuration.ConfigurationErrorsException(NativeInterop.MessageResources.Current.GetString("E_CONFIG_MissingKeyAttribute"), node);
                        }

                        settings.Remove(node.Attributes["key"].InnerText);
                        break;
                    case "clear":
                        settings.Clear();
                        break;
                }
            }

            settings.MakeReadOnly();

            return settings;
        }
    
        private class ConfigCollection : System.Collections.Specialized.NameValueCollection
        {

            public ConfigCollection() : 
                    base()
            {
            }

            public ConfigCollection(SettingsSectionHandler.ConfigCollection source) : 
                    base(source)
            {
            }

            public void MakeReadOnly()
            {
                this.IsReadOnly = true;
            }

        }
    }

}
