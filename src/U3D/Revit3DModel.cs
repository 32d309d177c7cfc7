/*
 * Exports the elements visible in Revit's active 3D view to a U3D file. GenerateU3DFileStub runs
 * GenerateU3DFile through the progress form. GenerateU3DFile collects the view's elements and
 * records their category names in a first pass. It then writes one group node per category and a
 * view node, and walks each element's geometry in a second pass. Add3DObject overloads turn
 * solids, meshes and polylines into Revit3DObject trees, and Insert3DObject writes each tree as
 * group and model nodes with shared materials, shaders and CLOD meshes. The name counter, material
 * cache and object counter live on the instance and carry over between exports.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Mirilix.U3D;
using Mirilix.U3D.Blocks;
using Mirilix.U3D.Blocks.U3DExtTypes;

using Mirilix.Utilities.GUI;

using SlimDX;

namespace Mirilix.WelvoDor.U3D
{
    /// <summary>
    /// Selects how the solid overload of Add3DObject builds objects. CompleteObject triangulates
    /// all faces into one object, colored by the first face material found. SplitObjectOnMaterial
    /// groups faces by material color and makes one child object per group when there is more than
    /// one group.
    /// </summary>
    public enum ObjectCreationStrategy
    {
        CompleteObject,
        SplitObjectOnMaterial
    }

    public class Revit3DModel
    {
        /// <summary>
        /// Category name used for elements that have none. GenerateU3DFile writes its group node
        /// after all the others. It is static and public, so assigning it changes it for every
        /// instance.
        /// </summary>
        public static string GenericCategory = Properties.Resources.StrGenericCategory;
        public Revit3DCategorySet CategorySet { get { return m_oCategorySet; } 
        }

        /// <summary>
        /// The solid overload of Add3DObject reads this on every call; it defaults to
        /// SplitObjectOnMaterial.
        /// </summary>
        public ObjectCreationStrategy CreationStrategy
        {
            get { return m_eCreationStrategy; }
            set { m_eCreationStrategy = value; }
        }

        /// <summary>
        /// Replaced with a new set at the start of every GenerateCategoriesFromElements call, so it
        /// holds only the categories of the last collected view.
        /// </summary>
        protected Revit3DCategorySet m_oCategorySet;

        protected ObjectCreationStrategy m_eCreationStrategy = ObjectCreationStrategy.SplitObjectOnMaterial;

        protected UIApplication m_oRevitApp;
        /// <summary>
        /// Counts the model nodes written so far and gives each material and shading modifier a
        /// distinct numeric suffix. Only Reset sets it back to zero, and Reset runs only in the
        /// constructor, so it keeps growing across repeated exports on one instance.
        /// </summary>
        protected int m_iObjCount;
        /// <summary>
        /// Records how many times GetName has handed out each base name. Nothing clears it, so
        /// names stay distinct across every export made by this instance.
        /// </summary>
        protected Dictionary<string, int> m_oNamesList = new Dictionary<string, int>();
        /// <summary>
        /// Maps a color-and-opacity string to the number used in the shader name, so leaves with
        /// the same appearance share one material and one shader.
        /// </summary>
        protected Dictionary<string, int> m_oMatterialDescription = new Dictionary<string, int>();

        /// <summary>
        /// Subscribing GenerateU3DFile to GenerateU3DEvent is what lets GenerateU3DFileStub reach
        /// it through the form's Invoke.
        /// </summary>
        public Revit3DModel(UIApplication revitApp)
        {
            Reset();

            m_oRevitApp = revitApp;
            GenerateU3DEvent += (GenerateU3DFile);
        }

        /// <summary>
        /// Returns the name unchanged the first time and with a running suffix afterwards. Asking
        /// for "Wall" three times gives "Wall", "Wall - 2" and "Wall - 3". Node palette keys come
        /// from here, which keeps them distinct.
        /// </summary>
        public string GetName(string name)
        {
            if (m_oNamesList.ContainsKey(name)) {
                m_oNamesList[name]++;
                string nameTmp = name + " - " + m_oNamesList[name];
                return nameTmp;
            } else {
                m_oNamesList.Add(name, 1);
                return name;
            }
        }

        /// <summary>
        /// Writes one Revit3DObject into the file. An object with children becomes a group node,
        /// and each child is inserted recursively under that node's name. A leaf has all its meshes
        /// merged into one model node, with a material, a shader, a shading modifier and a CLOD
        /// mesh resource. parent is the group node name in recursive calls and null at top level.
        /// </summary>
        protected void Insert3DObject(U3DFile u3d, Revit3DObject obj, string parent)
        {
            List<U3DBaseFace> faceList = new List<U3DBaseFace>();
            List<SlimDX.Vector3> vertices = new List<Vector3>();

            // Nested objects are parented to their group node. Top-level objects go under their
            // own category node, or under the generic node when that category was not recorded.
            var defaultCategoryName = parent;
            if (string.IsNullOrEmpty(parent))
            {
                defaultCategoryName = GenericCategory;
                if (CategorySet.CategoryExists(obj.Category))
                {
                    defaultCategoryName = obj.Category;
                }
            }

            if (obj.Children.Count != 0)
            {
                var descr = obj.Name;
                var nodeName = descr;
                // The group name must be distinct because NodePalette is keyed by it and the
                // children name it as their parent.
                nodeName = GetName(nodeName);

                U3DBlockGroupNode node = new U3DBlockGroupNode(nodeName, defaultCategoryName);
                u3d.NodePalette.Add(nodeName, node);

                for (int i = 0; i < obj.Children.Count; ++i)
                {
                    Insert3DObject(u3d, obj.Children[i], nodeName);
                }
            }
            else
            {
                // All meshes go into one vertex list, so each mesh's local triangle indices are
                // shifted by the number of vertices already added. offsetIndex starts at 1 and the
                // index math subtracts 1 again. For example, after a first mesh of 4 vertices the
                // offset is 5, so index 2 in the second mesh becomes 2 + 5 - 1 = 6.
                int offsetIndex = 1;
                foreach (var mesh in obj.Meshes)
                {
                    foreach (var vertex in mesh.Vertices)
                    {
                        SlimDX.Vector3 vrx = new SlimDX.Vector3((float)vertex.X, (float)vertex.Y, (float)vertex.Z);
                        vertices.Add(vrx);
                    }

                    var num = mesh.NumTriangles;
                    // Each triangle becomes a face with three corners. Every corner uses normal
                    // index 0 and has an empty texture coordinate list, and every face is built
                    // with 0 as its first argument.
                    for (int i = 0; i < num; ++i)
                    {
                        MeshTriangle triangle = mesh.get_Triangle(i);

                        U3DBaseCornerInfo[] listIndex = new U3DBaseCornerInfo[3];
                        listIndex[0] = new U3DBaseCornerInfo();
                        listIndex[0].PositionIndex = triangle.get_Index(0) + (uint)offsetIndex - (uint)1;
                        listIndex[0].NormalIndex = 0;
                        listIndex[0].TextureCoordIndex = new uint[] { };

                        listIndex[1] = new U3DBaseCornerInfo();
                        listIndex[1].PositionIndex = triangle.get_Index(1) + (uint)offsetIndex - (uint)1;
                        listIndex[1].NormalIndex = 0;
                        listIndex[1].TextureCoordIndex = new uint[] { };

                        listIndex[2] = new U3DBaseCornerInfo();
                        listIndex[2].PositionIndex = triangle.get_Index(2) + (uint)offsetIndex - (uint)1;
                        listIndex[2].NormalIndex = 0;
                        listIndex[2].TextureCoordIndex = new uint[] { };

                        var face = new U3DBaseFace(0, listIndex);
                        faceList.Add(face);
                    }
                    offsetIndex += mesh.Vertices.Count;
                }
                // A leaf with no vertices, such as one holding only polylines, writes no node or
                // resource and leaves m_iObjCount unchanged.
                if (vertices.Count > 0)
                {
                    int ind = faceList.Count;
                    // Repeats the last face once, so the face list is one entry longer than the
                    // triangle count. This needs at least one face, since an empty list would be
                    // indexed at -1.
                    faceList.Add(faceList[ind - 1]);


                    string strName = obj.Name;
                    if (obj.Parent != null)
                    {
                        //Does the object have parent - adds "element" word to his name
                        strName = parent + Properties.Resources.StrElement;
                    }

                    // Unnamed leaves all share the base name "-", giving "-", then "- - 2", and so
                    // on.
                    if (string.IsNullOrEmpty(strName)) {
                        strName = GetName("-");
                    } else {
                        strName = GetName(strName);
                    }


                    // The same name serves as the node's key, its resource name and the CLOD
                    // mesh's palette key, which ties the model node to its mesh.
                    var nodeName = strName;
                    U3DBlockModelNode node = new U3DBlockModelNode(nodeName, strName);
                    U3DExtTypes.U3DParentNode parentU3D = new U3DExtTypes.U3DParentNode(defaultCategoryName);
                    node.SetParentNode(parentU3D);
                    u3d.NodePalette.Add(nodeName, node);

                    // A new default material is built for every leaf, but it enters the palette
                    // only when its appearance has not been seen before.
                    U3DBlockMaterialResource material = U3DBlockMaterialResource.GetDefault(null);
                    material.SetName("material_" + m_iObjCount);

                    // Without a color, the diffuse color is a fixed blue-green and the default
                    // opacity stays. With a color, each 0–255 channel is scaled to 0–1, and the
                    // transparency percentage becomes opacity: 25 gives 1 - 0.25 = 0.75.
                    if (obj.ObjectColor == null)
                    {
                        material.DiffuseColor = new SlimDX.Color4(0.01f, 0.5f, 0.7f);
                    }
                    else
                    {
                        float red = (float)(obj.ObjectColor.Red) / (float)255;
                        float green = (float)(obj.ObjectColor.Green) / (float)255;
                        float blue = (float)(obj.ObjectColor.Blue) / (float)255;
                        material.DiffuseColor = new SlimDX.Color4(red, green, blue);
                        material.Opacity = 1 - (obj.Transparency / 100f);
                    }

                    int pos = 0;

                    // The key combines diffuse color and opacity, so two leaves that differ only
                    // in transparency get separate materials and shaders.
                    string descr = material.DiffuseColor.Red + "-" + material.DiffuseColor.Green + "-" + material.DiffuseColor.Blue + "-" + material.Opacity;
                    if (!m_oMatterialDescription.ContainsKey(descr))
                    {
                        // pos is read before the material is added, so it equals the palette count
                        // minus one at that moment. It names the shader, and pos + 1 becomes the
                        // shading ID. The cache stores pos, so later leaves with the same key
                        // reuse this shader name.
                        pos = u3d.MaterialResourcePalette.Count - 1;
                        m_oMatterialDescription.Add(descr, pos);

                        u3d.MaterialResourcePalette.Add(material.Name, material);

                        U3DBlockLitTextureShader lightTextureShader = U3DBlockLitTextureShader.GetDefault(null);
                        lightTextureShader.SetName("shader_" + pos);
                        lightTextureShader.SetMaterialName(material.Name);
                        u3d.LitTextureShaderResourcePalette.Add(lightTextureShader.Name, lightTextureShader);
                    }
                    else
                    {
                        pos = m_oMatterialDescription[descr];
                    }

                    // The modifier name carries m_iObjCount, so it differs for every model node,
                    // while the shader it points to may be shared with other nodes.
                    U3DBlockShadingModifier shadingModifier = new U3DBlockShadingModifier("shaderModifier_" + m_iObjCount, "shader_" + pos);
                    node.ShadingModifier = shadingModifier;

                    U3DBlockCLODMesh clodMesh = (U3DBlockCLODMesh)U3DBlockCLODMesh.GetDefault(null);
                    clodMesh.SetName(strName);
                    U3DExtTypes.U3DShadingDescription shadingDescr = new U3DExtTypes.U3DShadingDescription();

                    // The shading ID is pos plus one; with pos 0 the ID is 1.
                    shadingDescr.OriginalShadingID = (uint)pos + 1;
                    clodMesh.AddShadingDescription(shadingDescr);

                    // Gives the mesh the merged positions and faces, null normals, and empty
                    // diffuse, specular and texture coordinate arrays.
                    clodMesh.CLODMeshBaseContinuation = new U3DBlockCLODMeshContinuation(clodMesh, nodeName,
                        vertices.ToArray(), null, (faceList.ToArray()),
                        new Color4[] { }, new Color4[] { }, new U3DTextureCoord[] { });
                    u3d.ModelResourcePalette.Add(nodeName, clodMesh);

                    // Incremented only after a model node is written, so the material and modifier
                    // suffixes advance once per written model.
                    m_iObjCount++;
                }
            }
        }

        internal delegate bool GenerateU3DDelegate(string outputFileName);
        private IProgressCallback m_oCallback;
        internal event GenerateU3DDelegate GenerateU3DEvent;
        /// <summary>
        /// Calls GenerateU3DFile through Control.Invoke on the given form, which runs it on that
        /// form's UI thread and waits for its result. The cast throws unless the form implements
        /// IProgressCallback. GenerateU3DFile also treats the stored callback as a FormProgress
        /// without a null check.
        /// </summary>
        public bool GenerateU3DFileStub(string fileName, System.Windows.Forms.Form pCallback)
        {
            m_oCallback = (IProgressCallback)pCallback;
            return (bool)pCallback.Invoke(GenerateU3DEvent, fileName);
        }

        /// <summary>
        /// Returns false when the active view is not 3D, when either pass is cancelled, or when a
        /// CreateU3DException is caught; any other exception propagates. Categories must be
        /// collected before objects, so that Insert3DObject can place top-level nodes under
        /// category nodes that already exist.
        /// </summary>
        public bool GenerateU3DFile(string fileName)
        {
            UIDocument activeDoc = m_oRevitApp.ActiveUIDocument;

            // find the 3D view
            View3D view3D = activeDoc.ActiveView as View3D;
            if (view3D == null)
                return false;

            // Passing the active view's id limits the collection to elements visible in that view.
            FilteredElementCollector collector = new FilteredElementCollector(activeDoc.Document, activeDoc.Document.ActiveView.Id);

            ICollection<Autodesk.Revit.DB.Element> viewElements = collector.ToElements();

            try
            {
                U3DFile u3d = new U3DFile();
                var res = GenerateCategoriesFromElements(viewElements);
                if (!res)
                {
                    return false;
                }

                if (CategorySet != null)
                {
                    bool foundGenericCategory = false;
                    List<string> list = new List<string>();
                    foreach (KeyValuePair<string, Revit3DCategory> kvp in CategorySet.Categories)
                    {
                        list.Add(kvp.Key);
                    }

                    // Category group nodes are added in culture-sensitive alphabetical order. The
                    // generic category is held back and added last, but only if some element used
                    // it.
                    list.Sort((x, y) => string.Compare(x, y));

                    foreach (string key in list)
                    {
                        var cat = CategorySet.Categories[key];
                        if (cat.Name == GenericCategory)
                        {
                            foundGenericCategory = true;
                            continue;
                        }

                        U3DBlockGroupNode node = new U3DBlockGroupNode(cat.Name);
                        u3d.NodePalette.Add(cat.Name, node);
                    }

                    if (foundGenericCategory)
                    {
                        U3DBlockGroupNode genNode = new U3DBlockGroupNode(GenericCategory);
                        u3d.NodePalette.Add(GenericCategory, genNode);
                    }
                }

                // One view node with a fixed name is added before any model nodes are written.
                U3DBlockViewNode viewNode = new U3DBlockViewNode("view", "camera_revit");
                u3d.ViewNodePalette.Add("view", viewNode);

                res = Generate3DObjects(u3d, viewElements);
                if (!res)
                {
                    return false;
                }

                (m_oCallback as FormProgress).Text = Properties.Resources.StrSaveU3DFile;
                // DoEvents lets the form repaint the new status text before the file write starts.
                System.Windows.Forms.Application.DoEvents();

                u3d.WriteToFile(fileName);
                System.GC.Collect();
            }
            catch (CreateU3DException ex)
            {
                // A result of -1 sets the progress form's Result to 1; any other result leaves
                // Result unchanged. Both cases return false.
                if (ex.Result == -1)
                {
                    (m_oCallback as FormProgress).Result = 1;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// First pass. Builds a fresh category set from the category name of every element, using
        /// GenericCategory for elements without a category. It returns false only when the progress
        /// form reports Cancel, after setting its Result to 2. Without a callback it always
        /// completes.
        /// </summary>
        protected bool GenerateCategoriesFromElements(ICollection<Autodesk.Revit.DB.Element> elements)
        {
            m_oCategorySet = new Revit3DCategorySet();

            int numElement = 0;
            int numElements = elements.Count;

            if (m_oCallback != null)
            {
                (m_oCallback as FormProgress).Text = Properties.Resources.StrGenerateCategoriesProgress;
                (m_oCallback as FormProgress).EnableTimer = false;
                // Progress runs from 0 to the element count, one step per element. Calling
                // DoEvents keeps the form responsive, so a Cancel press can change DialogResult
                // between elements.
                m_oCallback.Begin(0, numElements);
                System.Windows.Forms.Application.DoEvents();
            }

            foreach (var e in elements)
            {
                if (m_oCallback != null)
                {
                    if ((m_oCallback as FormProgress).DialogResult == System.Windows.Forms.DialogResult.Cancel)
                    {
                        (m_oCallback as FormProgress).Result = 2;
                        return false;
                    }

                    var tmpstr = string.Format(Properties.Resources.StrProcessingElement2, ++numElement, numElements);
                    m_oCallback.SetText(tmpstr);
                    m_oCallback.StepTo((double)numElement);

                    System.Windows.Forms.Application.DoEvents();
                }

                var categoryName = GenericCategory;
                if (e.Category != null)
                {
                    categoryName = e.Category.Name;
                }

                m_oCategorySet.AddCategory(categoryName);
            }

            return true;
        }

        /// <summary>
        /// Second pass. Reads each element's geometry with default options, and turns geometry
        /// instances and bare solids into objects through Add3DObject. Cancellation works as in the
        /// first pass. Otherwise it returns true, including for elements that have no geometry.
        /// </summary>
        protected bool Generate3DObjects(U3DFile u3d, ICollection<Autodesk.Revit.DB.Element> elements)
        {
            int numElement = 0;
            int numElements = elements.Count;

            if (m_oCallback != null)
            {
                (m_oCallback as FormProgress).Text = Properties.Resources.StrU3DProgress;
                (m_oCallback as FormProgress).EnableTimer = false;
                m_oCallback.Begin(0, numElements);
                System.Windows.Forms.Application.DoEvents();
            }

            foreach (var e in elements)
            {
                // Forces a collection after every 1000 elements. numElement advances only inside
                // the callback block, so without a callback this never runs.
                if (numElement > 0)
                {
                    if (numElement % 1000 == 0)
                    {
                        System.GC.Collect();
                    }
                }

                if (m_oCallback != null)
                {
                    if ((m_oCallback as FormProgress).DialogResult == System.Windows.Forms.DialogResult.Cancel)
                    {
                        (m_oCallback as FormProgress).Result = 2;
                        return false;
                    }

                    // The progress text also shows m_iObjCount, the number of model nodes written
                    // so far.
                    var tmpstr = string.Format(Properties.Resources.StrProcessingElement, ++numElement, numElements, m_iObjCount);
                    m_oCallback.SetText(tmpstr);
                    m_oCallback.StepTo((double)numElement);

                    System.Windows.Forms.Application.DoEvents();
                }

                var geoElement = e.get_Geometry(new Options());

                if (geoElement != null)
                {
                    foreach (GeometryObject geoObject in geoElement.Objects)
                    {
                        if (geoObject is GeometryInstance)
                        {
                            var geoInstance = geoObject as GeometryInstance;

                            GeometryElement geoInstanceElement = geoInstance.SymbolGeometry;
                            if (geoInstanceElement != null)
                            {
                                // Instance geometry comes in symbol coordinates. GetTransformed
                                // applies the instance transform, so its meshes and solids appear
                                // at their place in the model.
                                geoInstanceElement = geoInstanceElement.GetTransformed(geoInstance.Transform);

                                // parentObject starts as null for each instance and is passed
                                // through every Add3DObject call. Under SplitObjectOnMaterial, the
                                // first solid creates the parent, and later solids and meshes
                                // attach to it. A mesh met before any solid is inserted on its
                                // own.
                                Revit3DObject parentObject = null;

                                foreach (var geoInstanceObject in geoInstanceElement.Objects)
                                {
                                    if (geoInstanceObject is Mesh)
                                    {
                                        parentObject = Add3DObject(e, geoInstanceObject as Mesh, u3d, geoObject, parentObject);
                                    }
                                    else if (geoInstanceObject is Solid)
                                    {
                                        parentObject = Add3DObject(e, geoInstanceObject as Solid, u3d, geoObject, parentObject);
                                    }
                                }

                                // A parent with several children becomes a group node. With
                                // exactly one child, the child is detached and inserted alone, so
                                // no one-member group is written; clearing Parent also makes
                                // Insert3DObject use the child's own name rather than the element
                                // suffix. A parent with no children writes nothing.
                                if (parentObject != null && parentObject.Children.Count > 1)
                                {
                                    Insert3DObject(u3d, parentObject, null);
                                }
                                else if (parentObject != null && parentObject.Children.Count == 1)
                                {
                                    parentObject.Children[0].Parent = null;
                                    Insert3DObject(u3d, parentObject.Children[0], null);
                                }
                            }
                        }

                        // Solids that sit directly in the element's geometry get no parent, so
                        // each one that produces output is inserted straight into the file.
                        if (geoObject is Solid)
                        {
                            Add3DObject(e, geoObject as Solid, u3d);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Clears the object counter, the material cache and the category set; the name counter in
        /// m_oNamesList is left as it is.
        /// </summary>
        protected void Reset()
        {
            m_iObjCount = 0;
            m_oMatterialDescription = new Dictionary<string, int>();
            m_oCategorySet = new Revit3DCategorySet();
        }

        protected Revit3DObject Add3DObject(Autodesk.Revit.DB.Element element,
            GeometryObject geoObject)
        {
            // Passes a null file, so the solid is converted but not inserted.
            return Add3DObject(element, geoObject, null);
        }

        /// <summary>
        /// Uses the face's own material element when it is set; otherwise it looks up the face's
        /// material id in the document's material settings.
        /// </summary>
        protected Material GetMaterial(Autodesk.Revit.DB.Element element, Face face)
        {
            if (face.MaterialElement != null)
            {
                return face.MaterialElement;
            }

            return element.Document.Settings.Materials[face.MaterialElementId];
        }

        /// <summary>
        /// Returns null for a null mesh; otherwise it looks up the mesh's material id in the
        /// document's material settings.
        /// </summary>
        protected Material GetMaterial(Autodesk.Revit.DB.Element element, Mesh mesh)
        {
            if (mesh == null)
            {
                return null;
            }

            return element.Document.Settings.Materials[mesh.MaterialElementId];
        }


        protected Revit3DObject Add3DObject(Autodesk.Revit.DB.Element element,
            GeometryObject geoObject, U3DFile u3d)
        {
            // Passes no parent geometry and no parent object, so under SplitObjectOnMaterial the
            // result is inserted directly and null is returned.
            return Add3DObject(element, geoObject, u3d, null, null);
        }

        /// <summary>
        /// Converts one solid and returns null for anything else. The return value is the parent
        /// object that the caller keeps passing on. It is null whenever the result went straight
        /// into the file, or when no parent was used.
        /// </summary>
        protected Revit3DObject Add3DObject(Autodesk.Revit.DB.Element element,
            GeometryObject geoObject, U3DFile u3d,
            GeometryObject parentGeoObject, Revit3DObject parentObject)
        {
            Solid solid = geoObject as Solid;
            if (solid == null)
            {
                return null;
            }

            var categoryName = GenericCategory;
            if (element.Category != null)
            {
                categoryName = element.Category.Name;
            }
            
            var descr = (element.Name);
            
            string objName = descr;

            // complete object
            if (this.CreationStrategy == ObjectCreationStrategy.CompleteObject)
            {
                // All faces are triangulated into one object. Its color, transparency and material
                // come from the first face that has a material, or it is gray (128, 128, 128) when
                // none does. The object is inserted directly and null is returned, so instance
                // pieces never form a parent under this strategy.
                Revit3DObject obj = new Revit3DObject(objName, categoryName);

                foreach (Face face in solid.Faces)
                {
                    Mesh mesh = face.Triangulate();
                    obj.Meshes.Add(mesh);

                    if (obj.ObjectMaterial == null)
                    {
                        var material = GetMaterial(element, face);
                        if (material != null)
                        {
                            obj.ObjectColor = material.Color;
                            obj.Transparency = material.Transparency;
                            obj.ObjectMaterial = material;
                        }
                    }
                }
                
                if (obj.ObjectMaterial == null)
                {
                    obj.ObjectColor = new Autodesk.Revit.DB.Color((byte)128, (byte)128, (byte)128);
                }

                if (u3d != null)
                {
                    Insert3DObject(u3d, obj, null);
                }

                return null;
            }
            else if ((this.CreationStrategy == ObjectCreationStrategy.SplitObjectOnMaterial))
            {
                // A parent is created only for pieces of a geometry instance, where
                // parentGeoObject is set, and only once per instance. It takes the element's name
                // and category.
                if (parentObject == null && parentGeoObject != null)
                {
                    parentObject = new Revit3DObject(objName, categoryName);
                }

                Revit3DObject obj = new Revit3DObject(objName, categoryName);

                // Groups faces by a material color key. A face with regions contributes each
                // region instead of itself, and faces without a material fall under the
                // empty-string key. The key is ordered red, blue, green, so color (200, 10, 30)
                // gives "200-30-10". Materials of equal color share a group, which takes the first
                // face's material.
                Dictionary<string, List<Face>> faceSets = new Dictionary<string, List<Face>>();

                foreach (Face face in solid.Faces)
                {
                    var regions = face.GetRegions();                    
                    if (regions != null && regions.Count > 0)
                    {
                        foreach (var f in regions)
                        {
                            var material = GetMaterial(element, f);
                            string descriptionStr = string.Empty;
                            if (material != null)
                            {
                                descriptionStr = material.Color.Red + "-" + material.Color.Blue + "-" + material.Color.Green;
                            }

                            if (!faceSets.ContainsKey(descriptionStr))
                            {
                                faceSets[descriptionStr] = new List<Face>();
                            }

                            List<Face> fcSet = null;
                            fcSet = faceSets[descriptionStr];
                            fcSet.Add(f);
                        }

                        continue;
                    }

                    var materialTmp = GetMaterial(element, face);
                    string descriptionStrTmp = string.Empty;
                    if (materialTmp != null)
                    {
                        descriptionStrTmp = materialTmp.Color.Red + "-" + materialTmp.Color.Blue + "-" + materialTmp.Color.Green;
                    }

                    if (!faceSets.ContainsKey(descriptionStrTmp))
                    {
                        faceSets[descriptionStrTmp] = new List<Face>();
                    }

                    List<Face> fcSetTmp = null;
                    fcSetTmp = faceSets[descriptionStrTmp];
                    fcSetTmp.Add(face);
                }

                // With no faces, the parent is returned untouched. With one group, obj holds all
                // the meshes itself and takes that group's material, or gray for the empty key.
                int count = faceSets.Keys.Count;
                if (count == 0)
                {
                    return parentObject;
                }
                else if (count == 1)
                {
                    string firstKey = faceSets.Keys.First();
                    var faceSet = faceSets[firstKey];
                    foreach (var face in faceSet)
                    {
                        Mesh mesh = face.Triangulate();
                        obj.Meshes.Add(mesh);
                    }

                    if (obj.Meshes.Count == 0)
                    {
                        return parentObject;
                    }
                    // A non-empty key was built from a non-null material for this same face, so
                    // the material can be used here without a check.
                    var material = GetMaterial(element, faceSet[0]);
                    if (firstKey != string.Empty)
                    {
                        obj.ObjectColor = material.Color;
                        obj.Transparency = material.Transparency;
                        obj.ObjectMaterial = material;
                    }
                    else
                    {
                        obj.ObjectColor = new Autodesk.Revit.DB.Color((byte)128, (byte)128, (byte)128);
                    }
                }
                else if (count > 1)
                {
                    // With several groups, obj becomes a container with one child per group. Each
                    // child is named after its group's material, or left unnamed when there is
                    // none, and colored by that material or gray. Children that end up with no
                    // meshes are left out.
                    foreach (var key in faceSets.Keys)
                    {
                        string name = string.Empty;

                        var faceSet = faceSets[key];
                        var material = GetMaterial(element, faceSet[0]);
                        if (material != null)
                        {
                            name = material.Name;
                        }

                        Revit3DObject childObj = new Revit3DObject(name, categoryName);
                        if (key != string.Empty)
                        {
                            if (material != null)
                            {
                                childObj.ObjectColor = material.Color;
                                childObj.Transparency = material.Transparency;
                                childObj.ObjectMaterial = material;
                            }
                            else
                            {
                                childObj.ObjectColor = new Autodesk.Revit.DB.Color((byte)128, (byte)128, (byte)128);
                            }
                        }
                        else
                        {
                            childObj.ObjectColor = new Autodesk.Revit.DB.Color((byte)128, (byte)128, (byte)128);
                        }

                        foreach (var face in faceSet)
                        {
                            Mesh mesh = face.Triangulate();
                            childObj.Meshes.Add(mesh);
                        }

                        if (childObj.Meshes.Count != 0)
                        {
                            obj.Children.Add(childObj);
                        }
                    }
                }

                // With a parent, obj is attached to it and Generate3DObjects inserts it later.
                // Without one, it is inserted now, but only if a file was given.
                if (parentObject != null)
                {
                    parentObject.Children.Add(obj);
                    obj.Parent = parentObject;

                    return parentObject;
                }
                else if (u3d != null)
                {
                    Insert3DObject(u3d, obj, null);
                }

                return parentObject;
            }
            
            return parentObject;
        }

        protected Revit3DObject Add3DObject(Autodesk.Revit.DB.Element element,
            PolyLine polyLine, U3DFile u3d,
            GeometryObject parentGeoObject, Revit3DObject parentObject)
        {
            // Wraps the polyline in a gray object. Insert3DObject writes no geometry for such an
            // object because it holds no meshes.
            var categoryName = GenericCategory;
            if (element.Category != null)
            {
                categoryName = element.Category.Name;
            }

            var descr = (element.Name);

            string objName = descr;
            Revit3DObject obj = new Revit3DObject(objName, categoryName);
            obj.PolyLines.Add(polyLine);
            obj.ObjectColor = new Autodesk.Revit.DB.Color((byte)128, (byte)128, (byte)128);

            if (parentObject != null)
            {
                parentObject.Children.Add(obj);
                obj.Parent = parentObject;

                return parentObject;
            }
            else if (u3d != null)
            {
                Insert3DObject(u3d, obj, null);
            }

            return parentObject;
        }

        protected Revit3DObject Add3DObject(Autodesk.Revit.DB.Element element,
            Mesh mesh, U3DFile u3d,
            GeometryObject parentGeoObject, Revit3DObject parentObject)
        {
            // Wraps a single mesh with its material's color and transparency, or gray when no
            // material is found. It then attaches the mesh to the given parent or inserts it
            // directly, and never creates a parent itself.
            var categoryName = GenericCategory;
            if (element.Category != null)
            {
                categoryName = element.Category.Name;
            }

            var descr = (element.Name);

            string objName = descr;

            Revit3DObject obj = new Revit3DObject(objName, categoryName);
            obj.Meshes.Add(mesh);
            
            var material = GetMaterial(element, mesh);
            if (material != null)
            {
                obj.ObjectColor = material.Color;
                obj.Transparency = material.Transparency;
                obj.ObjectMaterial = material;
            }
            else
            {
                obj.ObjectColor = new Autodesk.Revit.DB.Color((byte)128, (byte)128, (byte)128);
            }

            if (parentObject != null)
            {
                parentObject.Children.Add(obj);
                obj.Parent = parentObject;

                return parentObject;
            }
            else if (u3d != null)
            {
                Insert3DObject(u3d, obj, null);
            }

            return parentObject;
        }
    }
}
