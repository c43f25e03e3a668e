namespace TestWizard
{
    using Wizard.UI;

    /// <summary>
    /// The install wizard: its pages share what they collect in wizData.
    /// </summary>
    public class TestWizardSheet : WizardSheet
    {
        public WizardData wizData = new WizardData();

        public TestWizardSheet()
        {
            Text = "Deployment Wizard";
        }
    }
}
