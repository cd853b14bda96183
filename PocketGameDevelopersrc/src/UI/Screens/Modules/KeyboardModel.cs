/*
 * Holds the text being edited on a keyboard. It starts as the given string, or as empty with the
 * one-argument constructor, and only this class can change it afterwards because the setter is
 * private.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class KeyboardModel
    {
        public string editString { get; private set; }
        public KeyboardModel(ISystemProvider systemprovider, string editString)
        {
            this.editString = editString;
        }

        public KeyboardModel(ISystemProvider systemProvider)
        {
            this.editString = "";
        }
    }
}
