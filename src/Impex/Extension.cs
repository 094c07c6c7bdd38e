/*
 * Holds one named entry with a display name, an item string and an optional list of child entries,
 * so entries can form a tree; the three strings are kept together in a private struct.
 */
using System;
using System.Collections.Generic;

namespace SOSTAT.Services.Impex
{
    public class Extension
    {
        private List<Extension> m_SubExtensions;
        private tExtension m_tExtension;
        /// <summary>
        /// Only code in this assembly can create instances; the strings start empty, while
        /// SubExtensions stays null until a list is assigned.
        /// </summary>
        internal Extension()
        {
            m_tExtension.sName = String.Empty;
            m_tExtension.sDisplayName = String.Empty;
            m_tExtension.sItem = String.Empty;
        }
        public String Name { get { return m_tExtension.sName; } set { m_tExtension.sName = value; } }
        public String DisplayName { get { return m_tExtension.sDisplayName; } set { m_tExtension.sDisplayName = value; } }
        public String Item { get { return m_tExtension.sItem; } set { m_tExtension.sItem = value; } }
        public List<Extension> SubExtensions { get { return m_SubExtensions; } set { m_SubExtensions = value; } }
        private struct tExtension
        {
            public String sName;
            public String sDisplayName;
            public String sItem;
        }

    }
}
