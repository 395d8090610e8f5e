// Stand-in for TriLib's TriLibCore.AssetLoader (package not available here): glTF and GLB read through the served SharpGLTF.Core.
using System;
using System.IO;
using System.Threading.Tasks;
using SharpGLTF.Schema2;
using UnityEngine;

namespace TriLibCore
{
    /// <summary>
    /// Loads a model into one plain object: a box collider as large as the meshes' bounds (nothing is
    /// drawn here, so the box stands for the meshes) and a legacy Animation with one clip for each of
    /// the file's animations. The file is read on a pool thread; the callbacks run on the loop's.
    /// </summary>
    public static class AssetLoader
    {
        public static async void LoadModelFromStream(Stream stream, string filename, string fileExtension, Action<AssetLoaderContext> onLoad,
            Action<AssetLoaderContext> onMaterialsLoad, Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError)
        {
            ModelRoot model;
            try
            {
                model = await Task.Run(() => Read(stream, fileExtension));
            }
            catch (Exception e)
            {
                onError(new ContextualizedError(e));
                return;
            }

            var context = new AssetLoaderContext { RootGameObject = new GameObject(Path.GetFileNameWithoutExtension(filename)) };
            onProgress?.Invoke(context, 0.5f);
            var min = new System.Numerics.Vector3(float.MaxValue);
            var max = new System.Numerics.Vector3(float.MinValue);
            foreach (Node node in model.LogicalNodes)
            {
                if (node.Mesh == null)
                {
                    continue;
                }
                foreach (MeshPrimitive primitive in node.Mesh.Primitives)
                {
                    foreach (System.Numerics.Vector3 p in primitive.GetVertexAccessor("POSITION").AsVector3Array())
                    {
                        System.Numerics.Vector3 w = System.Numerics.Vector3.Transform(p, node.WorldMatrix);
                        min = System.Numerics.Vector3.Min(min, w);
                        max = System.Numerics.Vector3.Max(max, w);
                    }
                }
            }
            BoxCollider box = context.RootGameObject.AddComponent<BoxCollider>();
            box.center = new Vector3(min.X + max.X, min.Y + max.Y, min.Z + max.Z) * 0.5f;
            box.size = new Vector3(max.X - min.X, max.Y - min.Y, max.Z - min.Z);

            if (model.LogicalAnimations.Count > 0)
            {
                UnityEngine.Animation animation = context.RootGameObject.AddComponent<UnityEngine.Animation>();
                foreach (SharpGLTF.Schema2.Animation source in model.LogicalAnimations)
                {
                    string name = string.IsNullOrEmpty(source.Name) ? "Animation" + source.LogicalIndex : source.Name;
                    animation.AddClip(new AnimationClip { name = name, length = source.Duration }, name);
                }
            }

            onLoad(context);
            onMaterialsLoad?.Invoke(context);
            onProgress?.Invoke(context, 1f);
        }

        private static ModelRoot Read(Stream stream, string fileExtension)
        {
            string extension = fileExtension.TrimStart('.').ToLowerInvariant();
            if (extension != "gltf" && extension != "glb")
            {
                throw new NotSupportedException($"Can't read .{extension} models here, only glTF and GLB.");
            }
            // Only self-contained files: buffers inside the GLB or as data URIs.
            return ReadContext.Create(name => throw new FileNotFoundException("The model refers to an outside file.", name)).ReadSchema2(stream);
        }

        private class ContextualizedError : IContextualizedError
        {
            private readonly Exception _exception;

            public ContextualizedError(Exception exception)
            {
                _exception = exception;
            }

            public Exception GetInnerException() => _exception;
        }
    }
}
