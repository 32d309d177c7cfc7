/*
 * Groups a named object's meshes, faces and polylines with its color, transparency and material,
 * and links objects into a tree through Parent and Children. The geometry lists start empty, and
 * their setters can replace them whole.
 */
using System.Collections.Generic;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Mirilix.WelvoDor.U3D
{
    public class Revit3DObject
    {
        public string Name;
        public string Category;
        public Material ObjectMaterial;

        protected List<Mesh> m_oMeshes = new List<Mesh>();
        protected List<Face> m_oFaces = new List<Face>();
        protected List<PolyLine> m_oPolyLines = new List<PolyLine>();

        public Color ObjectColor;
        public int Transparency;

        /// <summary>
        /// Setting this does not add the object to the parent's Children list, and nothing here
        /// keeps the two links in step.
        /// </summary>
        public Revit3DObject Parent;
        public List<Revit3DObject> Children = new List<Revit3DObject>();

        /// <summary>
        /// Category stays null here, while Name is set to an empty string.
        /// </summary>
        public Revit3DObject()
        {
            Name = string.Empty;
        }

        public Revit3DObject(string name, string category)
        {
            Name = name;
            Category = category;
        }

        public List<Mesh> Meshes
        {
            get { return m_oMeshes; }
            set { m_oMeshes = value; }
        }

        public List<PolyLine> PolyLines
        {
            get { return m_oPolyLines; }
            set { m_oPolyLines = value; }
        }

        public List<Face> Faces
        {
            get { return m_oFaces; }
            set { m_oFaces = value; }
        }
    }
}
