/*
 * Starts the deployment wizard. Main turns on visual styles before any window exists, then runs
 * the sheet built by CreateSheet, whose pages appear in the order they are added.
 */
namespace TestWizard
{
    using System;
    using System.Windows.Forms;

    public static class Program
    {
        /// <summary> The wizard with its pages in order. </summary>
        public static TestWizardSheet CreateSheet()
        {
            var sheet = new TestWizardSheet();
            sheet.Pages.Add(new ProductCodePage());
            sheet.Pages.Add(new _4FeaturesPage());
            sheet.Pages.Add(new _5DestinationPage());
            sheet.Pages.Add(new _5ReadyPage());
            return sheet;
        }

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(CreateSheet());
        }
    }
}
