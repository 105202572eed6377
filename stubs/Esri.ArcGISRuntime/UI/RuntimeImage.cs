// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.UI): images given as bytes or read from a URI.
using System;
using System.Net;
using System.Threading.Tasks;
using RuntimeCoreNet.GeneratedWrappers;

namespace Esri.ArcGISRuntime.UI
{
    public class RuntimeImage : ILoadable
    {
        private CoreImage _coreImage;
        private readonly Uri _source;

        public RuntimeImage(byte[] imageData)
        {
            _coreImage = new CoreImage(imageData);
            LoadStatus = LoadStatus.NotLoaded;
        }

        public RuntimeImage(Uri source)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
        }

        private RuntimeImage(CoreImage coreImage, float dpi)
        {
            _coreImage = coreImage;
            Dpi = dpi;
            LoadStatus = LoadStatus.Loaded;
        }

        public Uri Source => _source;

        public LoadStatus LoadStatus { get; private set; } = LoadStatus.NotLoaded;

        public Exception LoadError { get; private set; }

        /// <summary>Dots per inch the pixels were made for.</summary>
        public float Dpi { get; private set; } = 96f;

        public double Width => LoadStatus == LoadStatus.Loaded ? _coreImage.Width : 0;

        public double Height => LoadStatus == LoadStatus.Loaded ? _coreImage.Height : 0;

        /// <summary>Reads the image from its URI (if it came from one) and decodes it.</summary>
        public async Task LoadAsync()
        {
            if (LoadStatus == LoadStatus.Loaded)
                return;
            LoadStatus = LoadStatus.Loading;
            try
            {
                if (_coreImage == null)
                {
                    using (var client = new WebClient())
                        _coreImage = new CoreImage(await client.DownloadDataTaskAsync(_source).ConfigureAwait(false));
                }
                var width = _coreImage.Width;
                LoadStatus = LoadStatus.Loaded;
            }
            catch (Exception ex)
            {
                LoadError = ex;
                LoadStatus = LoadStatus.FailedToLoad;
                throw;
            }
        }

        internal CoreImage CoreImage => _coreImage;

        internal static RuntimeImage CreateFromCore(CoreImage coreImage, float dpi) => coreImage == null ? null : new RuntimeImage(coreImage, dpi);

        internal static RuntimeImage CreateFromCore(CoreLoadableImage loadableImage, object context) =>
            loadableImage == null ? null : new RuntimeImage(new Uri(loadableImage.Uri, UriKind.RelativeOrAbsolute));
    }
}
