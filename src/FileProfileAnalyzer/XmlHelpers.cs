/*
 * Saves and restores a Windows Forms window's position, size and window state as integer
 * attributes on one "Form" XML element. ToXmlNode_Form returns the element unattached, so the
 * caller must append it beneath the root that FromXmlNode_Form later searches.
 */
using System.Windows.Forms;
using System.Xml;

namespace FileProfileAnalyzer
{
    static class XmlHelpers
    {
        public static void FromXmlNode_Form(XmlNode root, Form form)
        {
            // GetElementsByTagName searches all descendants, so a Form element at any depth
            // matches; root must be an XmlElement or the cast throws.
            XmlNodeList list = ((XmlElement)root).GetElementsByTagName("Form");

            // Zero or several matches are rejected instead of picking one.
            if (list.Count != 1)
            {
                throw new XmlException("Invalid XML");
            }

            XmlElement formElement = (XmlElement)list[0];

            XmlAttribute left = formElement.GetAttributeNode("Left");

            // Each attribute is optional and a missing one keeps the form's current value, but
            // non-integer text makes int.Parse throw after earlier attributes were already
            // applied.
            if (left != null)
            {
                form.Left = int.Parse(left.Value);
            }

            XmlAttribute top = formElement.GetAttributeNode("Top");

            if (top != null)
            {
                form.Top = int.Parse(top.Value);
            }

            XmlAttribute width = formElement.GetAttributeNode("Width");

            if (width != null)
            {
                form.Width = int.Parse(width.Value);
            }

            XmlAttribute height = formElement.GetAttributeNode("Height");

            if (height != null)
            {
                form.Height = int.Parse(height.Value);
            }

            XmlAttribute windowState = formElement.GetAttributeNode("WindowState");

            if (windowState != null)
            {
                // Reverses the integer cast used when saving, e.g. "2" becomes Maximized.
                form.WindowState = (FormWindowState) int.Parse(windowState.Value);
            }
        }

        public static XmlNode ToXmlNode_Form(XmlDocument document, Form form)
        {
            XmlElement formElement = document.CreateElement("Form");

            XmlAttribute left = document.CreateAttribute("Left");
            left.Value = form.Left.ToString();

            formElement.Attributes.Append(left);

            XmlAttribute top = document.CreateAttribute("Top");
            top.Value = form.Top.ToString();

            formElement.Attributes.Append(top);

            XmlAttribute width = document.CreateAttribute("Width");
            width.Value = form.Width.ToString();

            formElement.Attributes.Append(width);

            XmlAttribute height = document.CreateAttribute("Height");
            height.Value = form.Height.ToString();

            formElement.Attributes.Append(height);

            XmlAttribute windowState = document.CreateAttribute("WindowState");
            windowState.Value = ((int)form.WindowState).ToString();

            formElement.Attributes.Append(windowState);

            return formElement;
        }
    }
}
