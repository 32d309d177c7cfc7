/*
 * Keeps a set of category records keyed by name, so each distinct name is stored only once.
 * AddCategory ignores a name that is already present, and GetCategory returns null for an unknown
 * name instead of throwing.
 */
using System.Collections.Generic;

namespace Mirilix.WelvoDor.U3D
{
    public class Revit3DCategorySet
    {
        public Dictionary<string, Revit3DCategory> Categories 
        { 
            get { return m_oCategories; } 
        }
        /// <summary>
        /// The constructor creates this dictionary empty. Categories returns this same instance, so
        /// callers can read it or change it directly.
        /// </summary>
        protected Dictionary<string, Revit3DCategory> m_oCategories;

        public Revit3DCategorySet()
        {
            m_oCategories = new Dictionary<string, Revit3DCategory>();
        }

        public void AddCategory(string categoryName)
        {
            if (CategoryExists(categoryName))
            {
                return;
            }

            Revit3DCategory category = new Revit3DCategory(categoryName);
            m_oCategories.Add(categoryName, category);
        }

        public Revit3DCategory GetCategory(string categoryName)
        {
            if (CategoryExists(categoryName))
            {
                var category = m_oCategories[categoryName];
                return category;
            }

            return null;
        }

        public bool CategoryExists(string categoryName)
        {
            bool found = m_oCategories.ContainsKey(categoryName);
            return found;
        }
    }
}
