/*
 * Two string wrappers whose ToString returns the wrapped value, so they print as that value; a
 * UniqueKey built without an argument holds a null Key.
 */
namespace Ellano.Platform.Keys
{
    public class UniqueKey
    {
        public UniqueKey()
        {
        }

        public UniqueKey(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        public override string ToString()
        {
            return Key;
        }
    }

    public class Package
    {
        public Package(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
