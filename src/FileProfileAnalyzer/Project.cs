/*
 * Keeps a list of profiles and saves or loads it as a Project XML element with one child per
 * profile. Profiles match on file name plus date-time, so adding a matching profile or removing
 * one with no match throws. Adding and removing set the changed flag, while loading and saving
 * clear it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace FileProfileAnalyzer
{
    public class Project
    {
        private bool mChanged;
        private List<Profile> mProfiles = new List<Profile>();

        /// <summary>
        /// Clears existing profiles first; root should be an XmlElement, and each child node is
        /// parsed as one profile.
        /// </summary>
        public void FromXmlNode(XmlNode root)
        {
            mChanged = false;
            
            Clear();

            XmlElement element = root as XmlElement;

            foreach (XmlNode childNode in element.ChildNodes)
            {
                Profile profile = new Profile();
                profile.FromXmlNode(childNode);
                mProfiles.Add(profile);
            }
        }

        public XmlNode ToXmlNode(XmlDocument document)
        {
            mChanged = false;
            
            XmlElement root = document.CreateElement("Project");

            foreach (Profile profile in mProfiles)
            {
                root.AppendChild(profile.ToXmlNode(document));
            }

            return root;
        }

        public void Clear()
        {
            mProfiles.Clear();
        }

        public void AddProfile(Profile profile)
        {
            // Identity is file name plus date-time; Title is used only in the message.
            bool found = false;
            foreach (Profile p in mProfiles)
            {
                if (p.FileName == profile.FileName && p.DateTime == profile.DateTime)
                {
                    found = true;
                    break;
                }
            }
            
            if (found)
            {
                throw new InvalidOperationException("Profile \"" + profile.Title + "\" is already in the project");
            }

            mProfiles.Add(profile);
            
            mChanged = true;
        }

        public void RemoveProfile(Profile profile)
        {
            // Removes the first profile equal by file name and date-time, which is not necessarily
            // the instance passed in.
            int index = -1;
            for (int i = 0; i < mProfiles.Count; i++)
            {
                if (mProfiles[i].FileName == profile.FileName && mProfiles[i].DateTime == profile.DateTime)
                {
                    index = i;
                    break;
                }
            }
            
            if (index != -1)
            {
                mProfiles.RemoveAt(index);

                mChanged = true;
            }
            else
            {
                throw new InvalidOperationException("Profile \"" + profile.Title + "\" is not in the project");
            }
        }

        /// <summary>
        /// The live list is returned, so edits through it skip the duplicate check and leave the
        /// changed flag as it was.
        /// </summary>
        public List<Profile> Profiles
        {
            get { return mProfiles; }
        }
        public bool Changed
        {
            get { return mChanged; }
        }
    }
}
