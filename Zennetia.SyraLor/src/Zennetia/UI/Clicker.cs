/*
 * Declares a public delegate that takes no arguments and returns nothing.
 */
using System.Windows.Forms;

namespace Zennetia.UI
{
   public delegate void Clicker();
}
