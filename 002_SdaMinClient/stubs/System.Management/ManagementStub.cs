// Stand-in for the WMI host (System.Management) under Mono, whose own System.Management throws
// NotImplementedException. It holds only the members WmiPrinterList calls, and answers
// "Select * from win32_printer" with the Name and PortName of each line of a printers list:
// the file named by the environment variable WMI_PRINTERS, else printers.txt beside this assembly,
// one printer a line as "Name;PortName". Every other class has no instances.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// Keeps the path it is given. Connect does nothing, so any path is accepted.
    /// </summary>
    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void Connect()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        /// <summary>
        /// The class is the word after the first 'from', compared without letter case. "Select *
        /// from win32_printer" splits into four words, 'from' is at index 2, and the class is
        /// win32_printer. A query with no 'from', nothing after it, or another class gets an empty
        /// collection. The select list and any where clause are not applied.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var words = _query.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var from = Array.FindIndex(words, w => w.Equals("from", StringComparison.OrdinalIgnoreCase));
            var className = from >= 0 && from + 1 < words.Length ? words[from + 1] : string.Empty;
            var objects = new List<ManagementBaseObject>();
            if (className.Equals("win32_printer", StringComparison.OrdinalIgnoreCase))
            {
                // WMI_PRINTERS, when set and non-empty, takes precedence over printers.txt in the
                // assembly's folder. A path that does not exist yields no printers.
                var file = Environment.GetEnvironmentVariable("WMI_PRINTERS");
                if (string.IsNullOrEmpty(file))
                {
                    file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ManagementScope).Assembly.Location), "printers.txt");
                }
                if (File.Exists(file))
                {
                    // Whitespace-only lines are skipped. After trimming, the line " Office ;
                    // USB001 " gives Name Office and PortName USB001. A line with no ';' gives a
                    // null PortName, and fields after the second are ignored.
                    foreach (var line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0))
                    {
                        var fields = line.Split(';');
                        objects.Add(new ManagementBaseObject("Win32_Printer", new[]
                        {
                            new PropertyData("Name", fields[0].Trim()),
                            new PropertyData("PortName", fields.Length > 1 ? fields[1].Trim() : null),
                        }));
                    }
                }
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// foreach works over this class and PropertyDataCollection through their public GetEnumerator,
    /// MoveNext and Current, following the C# pattern, without IEnumerable.
    /// </summary>
    public class ManagementObjectCollection : IDisposable
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            _objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(_objects.GetEnumerator());
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            /// <summary>
            /// Not readonly: List&lt;T&gt;.Enumerator is a struct. A readonly field would hand
            /// MoveNext a copy on each call, so Current would never advance.
            /// </summary>
            private List<ManagementBaseObject>.Enumerator _inner;

            internal ManagementObjectEnumerator(List<ManagementBaseObject>.Enumerator inner)
            {
                _inner = inner;
            }

            public ManagementBaseObject Current => _inner.Current;

            public bool MoveNext()
            {
                return _inner.MoveNext();
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementBaseObject
    {
        private readonly string _className;

        internal ManagementBaseObject(string className, PropertyData[] properties)
        {
            _className = className;
            Properties = new PropertyDataCollection(properties);
        }

        public PropertyDataCollection Properties { get; }

        /// <summary>
        /// Formats as the class and the name, e.g. Win32_Printer.Name="Office". A missing Name
        /// property leaves the quotes empty.
        /// </summary>
        public override string ToString()
        {
            var name = Properties.Values.FirstOrDefault(p => p.Name == "Name")?.Value;
            return $"{_className}.Name=\"{name}\"";
        }
    }

    public class PropertyDataCollection
    {
        internal PropertyDataCollection(PropertyData[] values)
        {
            Values = values;
        }

        internal PropertyData[] Values { get; }

        public PropertyDataEnumerator GetEnumerator()
        {
            return new PropertyDataEnumerator(Values);
        }

        public class PropertyDataEnumerator
        {
            private readonly PropertyData[] _values;
            /// <summary>
            /// Starts before the first element so the first MoveNext moves to index 0. For two
            /// properties, MoveNext returns true, true, then false.
            /// </summary>
            private int _index = -1;

            internal PropertyDataEnumerator(PropertyData[] values)
            {
                _values = values;
            }

            public PropertyData Current => _values[_index];

            public bool MoveNext()
            {
                return ++_index < _values.Length;
            }
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
