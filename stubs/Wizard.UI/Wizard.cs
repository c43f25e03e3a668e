// Stand-in for the wizard framework (Wizard.UI) that the install wizard's pages derive from; no
// registry serves it. A WizardSheet is a form that shows its pages one at a time with Back, Next,
// Finish and Cancel; these are the types and members the pages in TestWizard use.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Wizard.UI
{
    /// <summary> The buttons of the sheet a page enables. </summary>
    [Flags]
    public enum WizardButtons
    {
        None = 0,
        Back = 1,
        Next = 2,
        Finish = 4
    }

    /// <summary> Passed to a page when the user leaves it with Next; Cancel keeps the page. </summary>
    public class WizardPageEventArgs : CancelEventArgs
    {
    }

    /// <summary> The title and subtitle at the top of a page. </summary>
    public class WizardBanner : UserControl
    {
        private readonly Label _title = new Label { Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold), Location = new Point(12, 8), AutoSize = true };
        private readonly Label _subtitle = new Label { Location = new Point(24, 28), AutoSize = true };

        public WizardBanner()
        {
            Dock = DockStyle.Top;
            Height = 56;
            BackColor = SystemColors.Window;
            Controls.Add(_title);
            Controls.Add(_subtitle);
        }

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }

        public string Subtitle
        {
            get { return _subtitle.Text; }
            set { _subtitle.Text = value; }
        }
    }

    /// <summary> A page of a sheet, with its banner in place before the page builds its controls. </summary>
    public class InternalWizardPage : UserControl
    {
        protected WizardBanner Banner;

        public InternalWizardPage()
        {
            Banner = new WizardBanner { Name = "Banner" };
            Controls.Add(Banner);
        }

        /// <summary> Raised each time the sheet shows the page. </summary>
        public event CancelEventHandler SetActive;

        internal void RaiseSetActive()
        {
            SetActive?.Invoke(this, new CancelEventArgs());
        }

        protected WizardSheet GetWizard()
        {
            return (WizardSheet)ParentForm;
        }

        protected void SetWizardButtons(WizardButtons buttons)
        {
            GetWizard()?.SetButtons(buttons);
        }

        /// <summary> Called when the user presses Next on this page. </summary>
        public virtual void OnWizardNext(WizardPageEventArgs e)
        {
        }
    }

    /// <summary> The form that holds the pages and the Back, Next, Finish and Cancel buttons. </summary>
    public class WizardSheet : Form
    {
        private readonly Panel _pagePanel = new Panel { Dock = DockStyle.Fill };
        private readonly Button _back = new Button { Name = "backButton", Text = "< &Back", Size = new Size(75, 23) };
        private readonly Button _next = new Button { Name = "nextButton", Text = "&Next >", Size = new Size(75, 23) };
        private readonly Button _finish = new Button { Name = "finishButton", Text = "&Finish", Size = new Size(75, 23) };
        private readonly Button _cancel = new Button { Name = "cancelButton", Text = "Cancel", Size = new Size(75, 23) };
        private int _current = -1;

        public WizardSheet()
        {
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { _cancel, _finish, _next, _back });
            Controls.Add(_pagePanel);
            Controls.Add(buttons);
            ClientSize = new Size(500, 360);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            _back.Click += (s, e) => ShowPage(_current - 1);
            _next.Click += (s, e) => MoveNext();
            _finish.Click += (s, e) => Close();
            _cancel.Click += (s, e) => Close();
            Load += (s, e) =>
            {
                // Every page sits in the sheet from the start, hidden until it is shown.
                foreach (InternalWizardPage page in Pages)
                {
                    page.Dock = DockStyle.Fill;
                    page.Visible = false;
                    _pagePanel.Controls.Add(page);
                }
                ShowPage(0);
            };
        }

        public List<InternalWizardPage> Pages { get; } = new List<InternalWizardPage>();

        /// <summary> The page on show. </summary>
        public InternalWizardPage CurrentPage
        {
            get { return _current >= 0 && _current < Pages.Count ? Pages[_current] : null; }
        }

        internal void SetButtons(WizardButtons buttons)
        {
            _back.Enabled = (buttons & WizardButtons.Back) != 0 && _current > 0;
            _next.Enabled = (buttons & WizardButtons.Next) != 0;
            _finish.Enabled = (buttons & WizardButtons.Finish) != 0;
        }

        /// <summary> Next on the last page, once that page has done its work, ends the wizard. </summary>
        private void MoveNext()
        {
            var e = new WizardPageEventArgs();
            CurrentPage.OnWizardNext(e);
            if (e.Cancel)
            {
                return;
            }
            if (_current == Pages.Count - 1)
            {
                Close();
            }
            else
            {
                ShowPage(_current + 1);
            }
        }

        private void ShowPage(int index)
        {
            if (index < 0 || index >= Pages.Count)
            {
                return;
            }
            CurrentPage?.Hide();
            _current = index;
            InternalWizardPage page = Pages[index];
            SetButtons(WizardButtons.Back | WizardButtons.Next);
            page.Show();
            page.RaiseSetActive();
        }
    }
}
