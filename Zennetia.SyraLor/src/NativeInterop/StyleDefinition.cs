/*
 * Holds map style supplements loaded from files under one name, and inherits the versioned cache
 * so each spec number keeps only its newest style.
 */
using System.IO;
using Zennetia.SyraLor.Mapping.VectorStyles;

namespace NativeInterop
{
    class StyleDefinition : VersionedCache<IMapStyleSupplement>
    {
        private string name;

        public StyleDefinition()
        {
        }

        public StyleDefinition(string name)
        {
            Name = name;
        }

        public string Name
        {
            get { return name; }
            internal set { name = value; }
        }

        public void LoadStyle(string filename)
        {
            IMapStyleSupplement style;

            // Path.GetExtension keeps the original case and == compares exactly, so "style.JSON"
            // throws while "style.json" loads.
            if (Path.GetExtension(filename) == ".json")
                style = new MapboxStyle(Name, filename);
            else throw new StyleLoadException("Failed to load style of unknown type.");

            Add(style);
        }
    }
}
