/*
 * Shows the running assembly's version and checks an XML feed for a newer one. The check button
 * reads the feed and takes the text of its version element, then compares that with the executing
 * assembly's version. It next navigates to a MessagePage that shows either a Yes/No download
 * prompt or an Ok notice. A wait cursor is set while the feed is read. Close_Click closes
 * whichever window hosts the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace ServicePOS.UpdateApp
{
    public partial class MainUpdatePage : Page
    {
        public MainUpdatePage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the executing assembly's version as Major.Minor.Build.Revision; if reading
                // it throws, the text becomes "Not installed".
                txtVersion.Text = "Version: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception)
            {
                txtVersion.Text = "Not installed";
            }
        }

        private void btnChkUpdate_Click(object sender, RoutedEventArgs e)
        {
            CheckForUpdate();
        }

        private void CheckForUpdate()
        {
            // Stays null unless the feed has a version element with text. Version.CompareTo(null)
            // is positive, so a feed without a version ends in "No updates are available."
            Version latestVersion = null;
            Mouse.OverrideCursor = Cursors.Wait;

            string xmlURL = "https://updates.example/2021/downloads/EasyServices/ServicePOS_Business.xml";
            string appName = "ServicePOS_Business";

            XmlTextReader reader = null;

            try
            {
                reader = new XmlTextReader(xmlURL);
                // A null XmlResolver stops the reader from resolving external resources such as a
                // DTD.
                reader.XmlResolver = null;
                reader.MoveToContent();
                string elementName = "";

                // The feed's root element must be named appName; any other root shows a message
                // box and leaves latestVersion null.
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == appName))
                {
                    // Walks every node after the root. elementName remembers the most recently
                    // opened element, so the next text node is credited to it. If several version
                    // elements appear, the last one wins.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            elementName = reader.Name;
                        }
                        else
                        {
                            if ((reader.NodeType == XmlNodeType.Text) && (reader.HasValue))
                            {
                                switch (elementName)
                                {
                                    case "version":
                                        // new Version throws on text it cannot parse, such as
                                        // "1.2.x", and the catch below then reports that no
                                        // updates are available.
                                        latestVersion = new Version(reader.Value);
                                        break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Error not found ServicePOS App");
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception)
            {
                // Any failure here shows the plain "no updates" notice: an unreachable feed,
                // malformed XML or bad version text. The method then returns before any
                // comparison.
                NavigationService?.Navigate(new MessagePage("No updates are available.", "Ok"));
                if (reader != null)
                {
                    reader.Close();
                    Mouse.OverrideCursor = null;
                }
                return;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    Mouse.OverrideCursor = null;
                }
            }

            if (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.CompareTo(latestVersion) < 0)
            {
                string message = "Version " + latestVersion.Major.ToString() + "." + latestVersion.Minor.ToString() + "." + latestVersion.Build.ToString() + "." + latestVersion.Revision.ToString() + " of ServicePOS is now available.\n" +
                    "Would you like to download the new version?";
                NavigationService?.Navigate(new MessagePage(message, "YesNo"));
            }
            else
            {
                NavigationService?.Navigate(new MessagePage("No updates are available.", "Ok"));
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // GetWindow finds the window hosting this page, and the null check covers a page with
            // no host window.
            Window parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                parentWindow.Close();
            }
        }
    }
}
