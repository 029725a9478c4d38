// Stand-in for the Unity engine's Resources: a view named NAME is built from the file Resources/NAME.txt beside
// the program, one line per object: its path under the view's root ("." for the root) and its component types.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Loads the view, outside the scene; Object.Instantiate puts a copy into the scene.</summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path + ".txt");
            GameObject view = null;
            if (File.Exists(file))
            {
                view = new GameObject(path, false);
                foreach (string[] words in File.ReadAllLines(file).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 0))
                {
                    GameObject target = words[0] == "." ? view : Child(view, words[0]);
                    foreach (string typeName in words.Skip(1))
                    {
                        target.AddComponent(typeof(Object).Assembly.GetTypes().First(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t)));
                    }
                }
            }
            return new ResourceRequest { asset = view as T };
        }

        static GameObject Child(GameObject parent, string path)
        {
            foreach (string part in path.Split('/'))
            {
                Transform child = parent.transform.Find(part);
                if (child == null)
                {
                    child = new GameObject(part, false).transform;
                    child.SetParent(parent.transform, false);
                }
                parent = child.gameObject;
            }
            return parent;
        }
    }

    /// <summary>Loading is done at once: isDone is true from the start.</summary>
    public class ResourceRequest
    {
        public bool isDone
        {
            get { return true; }
        }

        public Object asset { get; internal set; }
    }
}
