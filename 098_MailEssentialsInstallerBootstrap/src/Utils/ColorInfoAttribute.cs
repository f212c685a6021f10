/*
 * Attribute that carries one color string, fixed in the constructor and exposed read-only through
 * Color.
 */
using System;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils
{
    public class ColorInfoAttribute : Attribute
    {
        private String _color;

        public ColorInfoAttribute(String c)
        {
            this._color = c;
        }

        public String Color
        {
            get { return this._color; }
        }
    }
}
