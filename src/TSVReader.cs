/*
 * Maps rows of a table onto typed values: a caller names a column with Read(string), may set
 * layout options on the returned Header, then calls Read<T>(ref val), which picks a reader by T. A
 * cursor made of row, col and a header index moves forward after each cell, so chained reads take
 * columns in the order headers were registered. A collection comes from one cell split by the
 * separator, from columns sharing a header prefix, or from rows below that repeat the same key.
 * Vertical reads save and restore the cursor on pooled stacks and pass the rows they used outward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBENOR.common.objectpool.collections;
using System.Reflection;

namespace OBBENOR
{
/// <summary>
/// Every Read changes the shared cursor fields, so one instance follows one sequence of reads;
/// Dispose returns its pooled stacks and header list.
/// </summary>
public class TSVReader: IDisposable
{
    TxtTabFile tableFile;
	public TxtTabFile Table
	{
		get { return tableFile; }
	}

	private char seperator;
	public char Seperator
	{
		get { return seperator; }
	}

	/// <summary>
	/// The separator is used only to split one cell into collection elements. maxRow is fixed here
	/// from the table's row count and stops every vertical loop.
	/// </summary>
	public TSVReader(TxtTabFile tableFile, char seperator = ',')
	{
		this.tableFile = tableFile;
		this.seperator = seperator;
		maxRow = tableFile.RowCount;
		rows = StackPool<int>.Allocate();
		headerStack = StackPool<int>.Allocate();
		// The outermost level steps one row at a time; ReadLine and _UpdateLength peek at it.
		lens = StackPool<int>.Allocate();
		lens.Push(1);
		keyCols = StackPool<int>.Allocate();
		keys = StackPool<string>.Allocate();
	}
	/// <summary>
	/// Each positive member is one bit, and a negative member means that bit switched off: Vertical
	/// is not-Horizontal and Expanded is not-Compact. Combined equals Vertical, and Both is zero,
	/// so passing it to Header.Read sets no bit.
	/// </summary>
	public enum Options
	{
		Horizontal = 1,
		Vertical = -1,
		Both = 0,
		Compact = 2,
		Expanded = -2,
		Combined = -1
	}

	/// <summary>
	/// Layout settings for one column. category records which bits were set explicitly, and options
	/// records their values.
	/// </summary>
	public class Header
	{
		private TSVReader reader;
		public string name;
		public int column;
		public string title;
		private int options;
		private int category;
		public SortedDictionary<int, string> horizontalHeaders;

		public Header(TSVReader reader)
		{
			this.reader = reader;
			this.name = "";
			this.column = -1;
			this.title = "";
			this.options = 0;
			this.category = 0;
			this.horizontalHeaders = null;
		}

		/// <summary>
		/// Bits that were never set fall back to defaultValue. A negative option asks its positive
		/// bit with the opposite default and negates the answer, e.g. Is(Expanded, false) becomes
		/// !Is(Compact, true), which is true only after Read(Expanded) cleared bit 2 and marked it
		/// in category.
		/// </summary>
		public bool Is(Options option, bool defaultValue)
		{
			int optionValue = (int)option;
			if (optionValue < 0)
			{
				return !Is((Options)(-optionValue), !defaultValue);
			}
			int flag = category & optionValue;
			if (flag == 0)
			{
				return defaultValue;
			}
			return (options & optionValue) != 0;
		}

		/// <summary>
		/// Records the option as explicit. Horizontal also fills, once, a map from column to
		/// trimmed suffix for every table header that starts with this name, e.g. name "Cost" with
		/// headers "Cost 1" and "Cost 2" gives {c1:"1", c2:"2"}. The sorted keys are later walked
		/// left to right.
		/// </summary>
		public Header Read(Options option)
		{
			int optionValue = (int)option;
			if (optionValue < 0)
			{
				options &= ~(-optionValue);
			}
			else
			{
				options |= optionValue;
			}
			int c = Math.Abs(optionValue);
			category |= c;
			if (option == Options.Horizontal)
			{
				if (horizontalHeaders == null)
				{
					horizontalHeaders = new SortedDictionary<int, string>();
				}
				if (horizontalHeaders.Count == 0)
				{
					foreach (var header in reader.Table.Header)
					{
						if (header.Key.StartsWith(name))
						{
							string second = header.Key.Substring(name.Length);
							second = second.Trim();
							horizontalHeaders[header.Value] = second;
						}
					}
                    // Runs only when the map was empty on this call; _AddHeader skips duplicates
                    // in the list but may still move the current header index.
                    reader._AddHeader(this);
                }
			}
			return this;
		}

		/// <summary>
		/// Forwards to the owning reader so a chain can go from one header to the next header, or
		/// on to reading the value.
		/// </summary>
		public Header Read(string header)
		{
			return reader.Read(header);
		}

		public TSVReader Read<T>(ref T val)
		{
			return reader.Read<T>(ref val);
		}

		public override string ToString()
		{
			return string.Format("{0} : {1}", name, column);
		}
    }

	/// <summary>
	/// Clearing headerCount and counting this content read makes the next Read(string) start a new
	/// chain in _AddHeader and move the current header index there.
	/// </summary>
	public TSVReader Read<T>(ref T val)
	{
        headerCount = 0;
        contentCount++;
		val = (T)Read(typeof(T));
		return this;
	}

	/// <summary>
	/// Reuses a registered header with the same name, or else builds one. A new header is
	/// registered only when the table has that column, so an unknown name returns a header with
	/// column -1 that no cursor step visits. lastHeader is kept for ReadElement.
	/// </summary>
	public Header Read(string headerName)
	{
		lastHeader = headerName;

		var header = _GetHeader(headerName);
		if (header != null)
		{
            _AddHeader(header);
			return header;
        }

		header = new Header(this);
		header.name = headerName;

		int c;
		if (Table.Header.TryGetValue(headerName, out c)
			&& c >= 0)
		{
			header.column = c;
            _AddHeader(header);
        }

		return header;
	}

	/// <summary>
	/// Order matters: string is tested before the interface checks, and ITSVData before IList, so a
	/// data type that is also a list unmarshals itself. A type that matches none of the checks
	/// throws.
	/// </summary>
	public object Read(Type type)
	{
	    object result = null;
		if (type == typeof(string))
		{
			result = ReadPrimitive<string>("");
		}
		else if (type.GetInterface("IDictionary") != null)
		{
			result = ReadDictionary(type);
		}
		else if (type == typeof(int))
		{
			result = ReadPrimitive<int>();
		}
        else if (type == typeof(uint))
        {
            result = ReadPrimitive<uint>();
        }
		else if (type.GetInterface("ITSVData") != null)
		{
			result = ReadData(type);
		}
		else if (type.GetInterface("IList") != null)
		{
			result = ReadList(type);
		}
		else if (type.GetInterface(typeof(ISet<>).Name) != null)
		{
			// The check uses the generic name of ISet<>, so any closed generic set type matches.
			result = ReadSet(type);
		}
		else if (type.GetInterface("ISortedSet") != null)
		{
			result = ReadSet(type);
		}
		else if (type.IsEnum)
		{
			result = ReadEnum(type);
		}
		else if (type == typeof(bool))
		{
			result = ReadBool();
		}
        else if (type == typeof(Int16))
        {
            result = ReadPrimitive<short>();
        }
        else if (type == typeof(UInt16))
        {
            result = ReadPrimitive<ushort>();
        }
        else if (type == typeof(Int64))
        {
            result = ReadPrimitive<Int64>();
        }
        else if (type == typeof(UInt64))
        {
            result = ReadPrimitive<UInt64>();
        }
        else if (type == typeof(float))
        {
            result = ReadPrimitive<float>();
        }
        else if (type == typeof(double))
        {
            result = ReadPrimitive<double>();
        }
        else if (type == typeof(byte))
        {
            result = ReadPrimitive<byte>();
        }
        else if (type == typeof(sbyte))
        {
            result = ReadPrimitive<sbyte>();
        }
        else if (type.GetInterface(typeof(ITableElement).Name) != null)
        {
            result = ReadElement(type);
        }
        else
		{
            throw new Exception(string.Format("Unsupported type: {0}", type));
		}
	    return result;
	}

    /// <summary>
    /// The element fills itself from the current row and the most recently named header. Neither
    /// col nor the header index moves here.
    /// </summary>
    public ITableElement ReadElement(Type type)
    {
        var val = _CreateInstance(type) as ITableElement;
        val.GetTableValue(Table, row, lastHeader);
        return val;

    }
    /// <summary>
    /// The column comes from the header registered at the current index, or from col when there is
    /// none. Both then move on by one, so the next chained read takes the following header or the
    /// next column.
    /// </summary>
    public T ReadPrimitive<T>(T defaultValue = default(T))
	{
		col = _GetColumn();
        
        T val = defaultValue;
        Table.FastGetValue(row, col, defaultValue, out val);

        header++;
        col++;

        return val;
	}

    /// <summary>
    /// Moves the cursor the same way as ReadPrimitive.
    /// </summary>
    public bool ReadBool(bool defaultValue = false)
    {
        col = _GetColumn();
        
        bool val = defaultValue;
        Table.FastGetValue(row, col, defaultValue, out val);
 
        header++;
        col++;

        return val;
    }

    /// <summary>
    /// Matching ignores case. A blank cell, or a name that fails to parse (which is logged), yields
    /// the enum's zero value from Activator. The cursor has already moved on in either case.
    /// </summary>
    public object ReadEnum(Type type)
	{
		col = _GetColumn();
		string valueString = "";
        Table.FastGetValue(row, col, valueString, out valueString);
		header++;
		col++;
        if (!string.IsNullOrWhiteSpace(valueString))
        {
            try
            {
                return Enum.Parse(type, valueString, true);
            }
            catch
            {
                CLogProcessor.Instance().LOG_CRI("Invalid enum {0}", valueString);
            }
        }
        return _CreateInstance(type);
    }

	/// <summary>
	/// The layout comes from the current header. Primitive and enum elements default to one
	/// separator-split cell unless the header is marked Expanded. Other elements default to
	/// expanded vertical rows, including when no header is registered.
	/// </summary>
	public object ReadList(Type type)
	{
		var header = _GetHeader();
		col = _GetColumn();
		var values = _CreateInstance(type) as System.Collections.IList;
		Type elementType = type.GetGenericArguments()[0];
        if (elementType.IsPrimitive || elementType.IsEnum)
        {
			if (header != null && header.Is(Options.Expanded, false))
			{
				if (header.Is(Options.Vertical, true))
				{
					// Saves the start row. The loop walks downward, and the row is restored
					// afterwards so the caller's ReadLine can skip the span recorded in lens.
					rows.Push(row);
					while (_SameKey(elementType))
					{
						// Each element gets its own frame: the key column, a one-row span, the
						// header index to rewind to, and the key cell, which _SameKey compares
						// with later rows. ReadLine then steps by that span, which nested reads
						// may have widened, and restores the header index before the frame is
						// popped.
						keyCols.Push(col);
						lens.Push(1);
						headerStack.Push(this.header);
						var key = "";
						Table.FastGetValue(row, col, key, out key);
						keys.Push(key);
						values.Add(Read(elementType));
						ReadLine();
						keys.Pop();
						lens.Pop();
						col = keyCols.Pop();
					}
					// Widens the enclosing level's span to the rows used, e.g. starting at row 5
					// and stopping at row 8 turns an outer span of 1 into 3.
					_UpdateLength();
					row = rows.Pop();
				}
				else
				{
					// Columns come from the header's prefix map in ascending order. Cells that
					// FastGetValue reports as not read are skipped, and col lands one past the
					// last mapped column.
					foreach (var i in header.horizontalHeaders)
					{
                        object val = _CreateInstance(elementType);
                        if (Table.FastGetValue(row, i.Key, val, out val))
                        {
                            values.Add(val);
                        }
					}
					this.header++;
					if (header.horizontalHeaders.Count > 0)
					{
						col = header.horizontalHeaders.Last().Key + 1;
					}
				}
			}
			else
			{
				string valueString = "";
				Table.FastGetValue(row, col, valueString, out valueString);
				// An empty cell gives an empty list rather than one empty element, which Split on
				// an empty string would produce.
				if (valueString.Length > 0)
				foreach (string s in valueString.Split(Seperator))
				{
					object val = GetValue(elementType, s);
					values.Add(val);
				}
				this.header++;
				col++;
			}
		}
		else
		{
			if (header == null || header.Is(Options.Expanded, true))
			{
				if (header == null || header.Is(Options.Vertical, true))
				{
					rows.Push(row);
					while (_SameKey(elementType))
					{
						keyCols.Push(col);
						lens.Push(1);
						headerStack.Push(this.header);
						string keyString = "";
						Table.FastGetValue(row, col, keyString, out keyString);
						keys.Push(keyString);
						values.Add(Read(elementType));
						ReadLine();
						keys.Pop();
						lens.Pop();
						col = keyCols.Pop();
					}
					_UpdateLength();
					row = rows.Pop();
				}
				else
				{
					foreach (var i in header.horizontalHeaders)
					{
						object element = _CreateInstance(elementType);
                        if (Table.FastGetValue(row, i.Key, element, out element))
                        {
                            values.Add(element);
                        }
					}
					this.header++;
					if (header.horizontalHeaders.Count > 0)
					{
						col = header.horizontalHeaders.Last().Key + 1;
					}
				}
			}
			else
			{
				string valueString = "";
				Table.FastGetValue(row, col, valueString, out valueString);
				if (valueString.Length > 0)
				foreach (string s in valueString.Split(Seperator))
				{
					object val = GetValue(elementType, s);
					values.Add(val);
				}
				this.header++;
				col++;
			}
		}
		return values;
	}

    /// <summary>
    /// string has no parameterless constructor, so it gets the empty string. Any other reference
    /// type needs a public parameterless one.
    /// </summary>
    private static object _CreateInstance(Type type)
    {
        if (type == typeof(string))
        {
            return "";
        }
        return Activator.CreateInstance(type);
    }

	/// <summary>
	/// Uses the same layouts as ReadList but adds through the set type's Add method, found by
	/// reflection. Unlike ReadList, non-primitive elements with no registered header are split from
	/// one cell.
	/// </summary>
	public object ReadSet(Type type)
	{
		var header = _GetHeader();
		col = _GetColumn();
		object values = _CreateInstance(type);
		Type elementType = type.GetGenericArguments()[0];
		MethodInfo method = type.GetMethod("Add");
		if (elementType.IsPrimitive || elementType.IsEnum)
		{
			if (header != null && header.Is(Options.Expanded, false))
			{
				if (header.Is(Options.Vertical, true))
				{
					rows.Push(row);
					while (_SameKey(elementType))
					{
						keyCols.Push(col);
						lens.Push(1);
						headerStack.Push(this.header);
						var key = "";
						Table.FastGetValue(row, col, key, out key);
						keys.Push(key);
						method.Invoke(values, new object[] { Read(elementType) });
						ReadLine();
						keys.Pop();
						lens.Pop();
						col = keyCols.Pop();
					}
					_UpdateLength();
					row = rows.Pop();
				}
				else
				{
					foreach (var i in header.horizontalHeaders)
					{
						object val = _CreateInstance(elementType);
						if (Table.FastGetValue(row, i.Key, val, out val))
						{
							method.Invoke(values, new object[] { val });
						}
					}
					this.header++;
					if (header.horizontalHeaders.Count > 0)
					{
						col = header.horizontalHeaders.Last().Key + 1;
					}
				}
			}
			else
			{
				string valueString = "";
				Table.FastGetValue(row, col, valueString, out valueString);
				if (valueString.Length > 0)
				foreach (string s in valueString.Split(Seperator))
				{
					object val = GetValue(elementType, s);
					method.Invoke(values, new object[] { val });
				}
				this.header++;
				col++;
			}
		}
		else
		{
			if (header != null && header.Is(Options.Expanded, true))
			{
				if (header.Is(Options.Vertical, true))
				{
					rows.Push(row);
					while (_SameKey(elementType))
					{
						keyCols.Push(col);
						lens.Push(1);
						headerStack.Push(this.header);
						var key = "";
						Table.FastGetValue(row, col, key, out key);
						keys.Push(key);
						method.Invoke(values, new object[] { Read(elementType) });
						ReadLine();
						keys.Pop();
						lens.Pop();
						col = keyCols.Pop();
					}
					_UpdateLength();
					row = rows.Pop();
				}
				else
				{
					foreach (var i in header.horizontalHeaders)
					{
						object val = _CreateInstance(elementType);
						if (Table.FastGetValue(row, i.Key, val, out val))
						{
							method.Invoke(values, new object[] { val });
						}
					}
					this.header++;
					if (header.horizontalHeaders.Count > 0)
					{
						col = header.horizontalHeaders.Last().Key + 1;
					}
				}
			}
			else
			{
				string valueString = "";
				Table.FastGetValue(row, col, valueString, out valueString);
				if (valueString.Length > 0)
				foreach (string s in valueString.Split(Seperator))
				{
					object val = GetValue(elementType, s);
					method.Invoke(values, new object[] { val });
				}
				this.header++;
				col++;
			}
		}
		return values;
	}

	/// <summary>
	/// Enum names are matched case-sensitively here, unlike in ReadEnum. A failed conversion is
	/// logged and falls back to the default instance, e.g. "abc" read as int gives 0.
	/// </summary>
	private static object GetValue(Type elementType, string valueString)
	{
		object result = null;
		if (elementType.IsEnum)
		{
			try
			{
				result = Enum.Parse(elementType, valueString);
			}
			catch (Exception ex)
			{
				CLogProcessor.Instance().LOG_CRI("Invalid value {0}: {1}", valueString, ex.ToString());
				result = _CreateInstance(elementType);
			}
		}
		else
		{
			result = _CreateInstance(elementType);
			try
			{
				result = Convert.ChangeType(valueString, elementType);
			}
			catch (Exception ex)
			{
				CLogProcessor.Instance().LOG_CRI("Invalid value {0}: {1}", valueString, ex.ToString());
			}
		}
		return result;
	}

	/// <summary>
	/// Primitive or string values under a Horizontal header are read across the prefix columns,
	/// with each key parsed from its header suffix. Every other case reads one key and one value
	/// per row, going down while the key run lasts.
	/// </summary>
	public object ReadDictionary(Type type)
	{
		var values = _CreateInstance(type) as System.Collections.IDictionary;
		Type keyType = type.GetGenericArguments()[0];
		Type valueType = type.GetGenericArguments()[1];
		if (valueType.IsPrimitive || valueType == typeof(string))
        {
			var header = _GetHeader();
			if (header != null && header.Is(Options.Horizontal, false))
			{
				foreach (var i in header.horizontalHeaders)
				{
					object key = GetValue(keyType, i.Value);
                    object val = _CreateInstance(valueType);
                    if (Table.FastGetValue(row, i.Key, val, out val))
                    {
                        values.Add(key, val);
                    }
				}
				this.header++;
				if (header.horizontalHeaders.Count > 0)
				{
					col = header.horizontalHeaders.Last().Key + 1;
				}
				return values;
			}
		}

		col = _GetColumn();
		rows.Push(row);
		while (_SameKey(keyType))
		{
			keyCols.Push(col);
			lens.Push(1);
			headerStack.Push(this.header);
			var key = "";
			Table.FastGetValue(row, col, key, out key);
			keys.Push(key);
            try
            {
                // Arguments are evaluated left to right, so the key is read from the key column
                // before the value's column. A duplicate key is logged and that row is dropped,
                // but the cursor still moves on.
                values.Add(Read(keyType), Read(valueType));
            }
            catch (ArgumentException)
            {
                CLogProcessor.Instance().LOG_CRI("Key '{0}' already exists in table {1}, row {2}, col {3}", key, Table.FilePath, row + (Table.HasDefaultRow ? 4 : 3), (char)('A' + (int)keyCols.Peek()));
            }
			ReadLine();
			keys.Pop();
			lens.Pop();
			col = keyCols.Pop();
		}
		_UpdateLength();
		row = rows.Pop();
		return values;
	}

	/// <summary>
	/// The type must implement ITSVData and unmarshal itself by calling back into this reader,
	/// which is how nested records recurse.
	/// </summary>
	public ITSVData ReadData(Type type)
	{
		var data = _CreateInstance(type) as ITSVData;
		data.UnMarshal(this);
		return data;
	}

	/// <summary>
	/// Steps down by the span on top of lens, which nested vertical reads may have widened, and
	/// rewinds to the header index the enclosing collection saved, so the next element starts from
	/// its first column. At the outer level, with nothing saved, it only moves rows.
	/// </summary>
	public TSVReader ReadLine()
	{
		row += lens.Peek();
		if (headerStack.Count > 0)
		{
			header = headerStack.Pop();
			col = _GetColumn();
		}
		return this;
	}

	/// <summary>
	/// Decides whether the current row still belongs to the element being collected. Past the last
	/// row it is false, and with no enclosing key it is true. Otherwise the key cell must be blank
	/// or repeat the enclosing key, the cell at the current column must be non-empty, and each
	/// outer key level must agree. Outer levels are checked by popping the top frame, recursing and
	/// pushing the frame back.
	/// </summary>
	protected bool _SameKey(Type type)
	{
		if (row >= maxRow)
		{
			return false;
		}
		if (keys.Count == 0 || keyCols.Count == 0)
		{
			return true;
		}
		int keyCol = keyCols.Peek();
		string nextKey = "";
		Table.FastGetValue(row, keyCol, nextKey, out nextKey);
		if (nextKey == "" || nextKey == keys.Peek())
		{
            nextKey = keys.Peek();
            string nextValue = "";
            Table.FastGetValue(row, _GetColumn(), nextValue, out nextValue);
            if ((type != typeof(string) && nextValue != "") || nextValue != "")
            {
                keyCols.Pop();
                keys.Pop();
                bool result = _SameKey(type);
                keyCols.Push(keyCol);
                keys.Push(nextKey);
                return result;
            }
			return false;
		}
		else
		{
			return false;
		}
	}

    protected void _UpdateLength()
    {
        int r = row - rows.Peek();
        if (r > lens.Peek())
        {
            lens.Pop();
            lens.Push(r);
        }
    }

    /// <summary>
    /// Keeps headers in the order they were first registered, the order header++ follows. Only the
    /// first name after a content read becomes current; later names in the same chain are just
    /// added, e.g. Read("a").Read("b").Read(ref x) starts at "a", and header++ moves to whatever
    /// follows "a" in the list, which is "b" when both were new.
    /// </summary>
    void _AddHeader(Header h)
    {
        if (headers == null) { headers = CollectionPool<List<Header>, Header>.Allocate(); }
        if (!headers.Contains(h)) { headers.Add(h); }
        if (contentCount > 0 || headerCount == 0)
        {
            headerCount = 0;
            contentCount = 0;
            header = headers.IndexOf(h);
        }
        ++headerCount;
    }
    Header _GetHeader(string name)
    {
        if (headers != null) { foreach (var h in headers) { if (h.name == name) { return h; } } }
        return null;
    }

    /// <summary>
    /// Returns null once the index runs past the list, so reads then fall back to col.
    /// </summary>
    Header _GetHeader()
    {
        if (headers != null && header < headers.Count)
        {
            return headers[header];
        }
        return null;
    }

    int _GetColumn(Header h)
    {
        if (h != null)
        {
            return h.column;
        }
        return col;
    }

    protected int _GetColumn()
    {
        return _GetColumn(_GetHeader());
    }

    /// <summary>
    /// Returns each pooled collection once; later calls do nothing. There is no finalizer here, so
    /// if Dispose is never called the collections are not returned.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                StackPool<int>.FreeAndNull(ref rows);
                StackPool<int>.FreeAndNull(ref headerStack);
                StackPool<int>.FreeAndNull(ref lens);
                StackPool<int>.FreeAndNull(ref keyCols);
                CollectionPool<List<Header>, Header>.FreeAndNull(ref headers);
                StackPool<string>.FreeAndNull(ref keys);
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// rows holds the start row of each vertical loop, headerStack the header index each element
    /// rewinds to, lens the row span per nesting level, and keyCols and keys the key column and key
    /// value of each active frame.
    /// </summary>
    private Stack<int> rows;
    private Stack<int> headerStack;
    private Stack<int> lens;
    private Stack<int> keyCols;
    List<Header> headers;
    private Stack<string> keys;
    private int row;
    private int col;
    private int maxRow;
    /// <summary>
    /// Index into headers of the header the next cell read uses. It may run past the list, in which
    /// case col is used.
    /// </summary>
    private int header;
    /// <summary>
    /// headerCount counts names chained since the last content read, and contentCount counts
    /// content reads since the last chain started. Together they let _AddHeader tell a new chain
    /// from a continuation.
    /// </summary>
    private int headerCount;
    private int contentCount;
    private string lastHeader;
    bool disposedValue;
}
}
