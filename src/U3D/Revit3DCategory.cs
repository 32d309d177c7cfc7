/*
 * Holds a category name supplied at construction that can be replaced later.
 */
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Mirilix.WelvoDor.U3D
{
    public class Revit3DCategory
    {
       public string Name
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

       /// <summary>
       /// The constructor overwrites this default, so Name is null only when null is passed or
       /// assigned.
       /// </summary>
       protected string m_sName = string.Empty;

       public Revit3DCategory(string categoryName)
        {
            Name = categoryName;
        }
    }
}
