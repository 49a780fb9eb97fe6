/*
 * Keeps a list of distinct items stored under a key through IOManager. The list is loaded in the
 * constructor and starts empty when nothing is stored. The whole list is written back after each
 * Add or Remove that changes it.
 */
using System;
using System.Collections.Generic;

public class CuratedList<T>
{
	string key;
	List<T> list;

	public CuratedList(string key)
	{
		this.key = key;
		LoadList();
	}

	public List<T> GetList()
	{
		return list;
	}

	/// <summary>
	/// Duplicates are found with the item type's Equals. A duplicate returns false and nothing is
	/// written.
	/// </summary>
	public bool Add(T item)
	{
		if (this.list == null)
		{
			this.list = new List<T>();
		}

		if (!this.list.Contains(item))
		{
			this.list.Add(item);
			WriteList();
			return true;
		}

		return false;
	}

	public bool Remove(T item)
	{
		if (this.list == null)
		{
			return false;
		}

		if (this.list.Contains(item))
		{
			this.list.Remove(item);
			WriteList();
			return true;
		}

		return false;
	}

	public bool Contains(T item)
	{
		if (this.list == null)
		{
			return false;
		}
		return this.list.Contains(item);
	}

	/// <summary>
	/// Returns default(T) when no item matches, as List.Find does.
	/// </summary>
	public T Find(Predicate<T> match)
	{
		return list.Find(match);
	}

	private void LoadList()
	{
		this.list = IOManager.ReadFromKey<List<T>>(this.key);

		if (this.list == null)
		{
			this.list = new List<T>();
		}
	}

	private void WriteList()
	{
		IOManager.WriteToKey(this.key, this.list);
	}
}
