/*
 * Takes a WPF Key, unlike the Windows Forms Keys used in IMapMouseHandler.
 */
using System.Windows.Input;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Visuals
{
    public interface IHotKeyHandler
    {
        void HandleHotKey(Key key);
    }
}
