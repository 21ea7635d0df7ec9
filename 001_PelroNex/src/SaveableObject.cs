using System.IO;
using System.Linq;
using System.Reflection;

namespace PelroNex
{
    /// <summary>
    /// Base for settings objects stored as one text line: each public writable field, taken in name
    /// order, becomes one value.
    /// </summary>
    public abstract class SaveableObject : ISaveableObject
    {
        /// <summary>
        /// Save to file
        /// </summary>
        /// <param name="filename"></param>
        public void Save(string filename)
        {
            Save(this, filename);
        }

        /// <summary>
        /// To string overide to call ToString static function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString(this);
        }

        /// <summary>
        /// ToString static function
        /// Converts object of any type to a string
        /// Only looks at public fields.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToString<T>(T obj) where T : ISaveableObject
        {
            // Fields are sorted by name so writing and reading agree on the order; renaming a
            // field changes its slot in saved lines. Numbers are written with the invariant
            // culture, e.g. 0.5. A null field value throws here.
            var variables = obj.GetType().GetFields().Where(x => x.IsPublic && !x.IsInitOnly).OrderBy(x => x.Name).Select(x => x.GetValue(obj) is System.IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : x.GetValue(obj).ToString()).ToList();
            return string.Join(";", variables);
        }
        /// <summary>
        /// Saves class object to file f
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="filename"></param>
        public static void Save<T>(T obj, string filename) where T : ISaveableObject
        {
            var sw = new StreamWriter(filename);
            sw.WriteLine(obj.ToString());
            sw.Close();
        }
        /// <summary>
        /// FromString
        /// Converts string s to an object of type T
        /// If T is an object the values are strings of it's public fields separated by commas or semicolons
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="s"></param>
        /// <returns></returns>
        public static T FromString<T>(string s) where T : ISaveableObject, new()
        {
            // Both separators are accepted, so no stored value may itself hold a comma or
            // semicolon, and a decimal comma in the text would split one number in two.
            var l = s.Split(new char[] { ';', ',' });
            var newObject = new T();
            return (T)GetSaveableObject(newObject, l);
        }
        /// <summary>
        /// FromFile
        /// Reads the first line of file "filename"  as a object of type T
        /// If T is an object the values are strings of it's public fields separated by commas or semicolons
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static T FromFile<T>(string filename) where T : ISaveableObject, new()
        {
            // Only the first line is read.
            using (var sr = new StreamReader(filename))
            {
                var obj = FromString<T>(sr.ReadLine());
                sr.Close();
                return obj;
            }
        }
        /// <summary>
        /// Private SerializableClass interfaced function to set values of an object from a list.
        /// Works with double, string and SerializableObject types.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        private static ISaveableObject GetSaveableObject(ISaveableObject obj, string[] s) // set the fields from the elements in the string list s
        {
            // Must use the same public, writable, name-ordered field list as ToString, or values
            // land in the wrong fields.
            var variables = obj.GetType().GetFields().Where(x => x.IsPublic && !x.IsInitOnly).OrderBy(x => x.Name).ToArray();
            // Stops at whichever runs out first: extra values are ignored and missing values leave
            // the remaining fields at their defaults.
            for (int sIndex = 0, vIndex = 0; sIndex < s.Length && vIndex < variables.Length; vIndex++)
            {
                // A nested saveable field takes as many consecutive values as it has public
                // writable fields, read into the instance already held by that field, so that
                // instance must not be null.
                if (variables[vIndex].FieldType.GetInterfaces().Contains(typeof(ISaveableObject)))
                {
                    var vObj = variables[vIndex].GetValue(obj);
                    // The count is that of the values the field writes, so a saveable field
                    // nested inside it counts with all of its own values.
                    var l = ToString((ISaveableObject)vObj).Split(';');
                    variables[vIndex].SetValue(obj, GetSaveableObject((ISaveableObject)vObj, s.Skip(sIndex).Take(l.Length).ToArray()));
                    sIndex += l.Length;
                }
                else
                {
                    // Every other field must accept a double; the value is parsed with the invariant
                    // culture, as ToString writes it.
                    variables[vIndex].SetValue(obj, System.Convert.ToDouble(s[sIndex], System.Globalization.CultureInfo.InvariantCulture));
                    sIndex++;
                }
            }
            return obj;
        }
    }
}
