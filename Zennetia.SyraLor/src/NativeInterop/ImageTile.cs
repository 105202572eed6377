/*
 * Holds a tile image together with a flag saying whether the tile is blank; both are fixed once
 * the tile is constructed. The parameterless constructor makes a blank tile with no image, and the
 * params constructor merges several tiles into one.
 */
namespace NativeInterop
{
    using System.Drawing;
    using Zennetia.SyraLor.ImageUtils;

    internal class ImageTile
    {
        private bool isBlank;
        private Image image;

        public ImageTile()
        {
            this.Image = null;
            this.IsBlank = true;
        }

        public ImageTile(Image image)
        {
            this.Image = image;
            this.IsBlank = false;
        }

        public ImageTile(Image image, bool isBlank)
        {
            this.Image = image;
            this.IsBlank = isBlank;
        }

        /// <summary>
        /// The result is blank only if every input tile is blank, so an empty tiles array gives a
        /// blank tile. The tiles' images go to ASPGraphicsUtils.MergeImages in array order,
        /// including the null image of a parameterless tile.
        /// </summary>
        public ImageTile(params ImageTile[] tiles)
        {
            this.IsBlank = true;
            Image[] images = new Image[tiles.Length];
            for (int i = 0; i < tiles.Length; i++)
            {
                ImageTile tile = tiles[i];
                images[i] = tile.Image;
                if (!tile.IsBlank)
                {
                    this.IsBlank = false;
                }
            }
            this.Image = ASPGraphicsUtils.MergeImages(images);
        }

        public bool IsBlank
        {
            get
            {
                return this.isBlank;
            }
            private set
            {
                this.isBlank = value;
            }
        }

        public Image Image
        {
            get
            {
                return this.image;
            }
            private set
            {
                this.image = value;
            }
        }
    }
}
