/*
 * Shows a report as text in one read-only, monospaced box that fills the window, with no wrapping
 * and scroll bars both ways; SetText replaces the whole text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TestSuite
{
    // A window showing the report of a test run
    public class TestSuiteForm : Form
    {
        private TextBox mTextBox;

        public TestSuiteForm()
        {
            Text = "Test Results";
            Size = new Size(800, 600);

            mTextBox = new TextBox();
            mTextBox.Multiline = true;
            mTextBox.ReadOnly = true;
            mTextBox.ScrollBars = ScrollBars.Both;
            mTextBox.WordWrap = false;
            mTextBox.Font = new Font(FontFamily.GenericMonospace, 9);
            mTextBox.Dock = DockStyle.Fill;
            Controls.Add(mTextBox);

            // Once the window is shown, the caret goes to the start and no text is left selected.
            Shown += delegate { mTextBox.Select(0, 0); };
        }

        public void SetText(string text)
        {
            mTextBox.Text = text;
        }
    }
}
