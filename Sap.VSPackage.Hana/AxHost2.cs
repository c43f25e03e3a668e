/*
 * Exposes AxHost's protected static GetIPictureDispFromPicture as a public helper that casts its
 * result to stdole.IPictureDisp; the private constructor keeps other classes from creating
 * instances.
 */
namespace Sap.VSPackage.Hana
{
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Windows.Forms;

    internal class AxHost2 : System.Windows.Forms.AxHost
    {
        // Methods
        private AxHost2()
            : base(null)
        {
        }

        public static stdole.IPictureDisp GetIPictureDispFromPicture(System.Drawing.Image image)
        {
            return (stdole.IPictureDisp)System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
        }
    }
}
