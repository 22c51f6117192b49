/*
 * Keeps DayLog objects and mirrors each one added in m_dayCache, keyed by day number, while
 * LocalUser.Instance.CurrentLog tracks the highest day seen. A first-time user gets day 1 made
 * locally instead of a disk load. A server load with an empty cache first fetches recent days,
 * then defers the full load until a log arrives. CreateLog dates each new day one after the
 * previous cached day.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine;


public class FoodLogManager : SaveableManager<DayLog>
{
	/// <summary>
	/// Every log passing through AddObject lands here, so HasDay, GetLog, GetLogsInRange and
	/// GetLogCount answer from this cache alone.
	/// </summary>
	public Dictionary<int, DayLog> m_dayCache = new Dictionary<int, DayLog>();

	public static FoodLogManager Instance { get; private set; }

	protected override void Awake()
	{
		Instance = this;
		
		base.Awake();
	}

	public override void LoadAllFromDisk()
	{
		if (LocalUser.Instance.Virgin)
		{
			CreateLog(1);
			return;
		}

		base.LoadAllFromDisk();
	}

	public void LoadFromServer()
	{
		// With an empty cache, the logs from DayCount minus 30 on are queried first; the full load waits
		// until the cache holds at least one day.
		if (m_dayCache.Count == 0)
		{
			QueryPair[] query = new QueryPair[2];
			query[0] = new QueryPair("Owner", ParseUser.CurrentUser);
			query[1] = new QueryPair("Day", LocalUser.DayCount - 30, QueryPair.QueryType.GreaterOrEqual);
			Server.Instance.FindObjectByField("DayLog", query, QueryResults);

			StartCoroutine(LoadFromServerLater());
		}
		else
		{
			base.LoadAllFromServer(false, string.Empty);
		}
		
	}

	private IEnumerator LoadFromServerLater()
	{
		// The loop checks once per frame until AddObject has cached a log, then waits a quarter
		// second more before the full load.
		while (m_dayCache.Count == 0)
		{
			yield return null;
		}
		yield return new WaitForSeconds(0.25f);

		base.LoadAllFromServer(false, string.Empty);
	}
	
	public override void AddObject(DayLog newObj)
	{
		base.AddObject(newObj);

		// Remember this log in the cache
		if (m_dayCache.ContainsKey(newObj.Day))
		{
			// If a day is added twice, the later object replaces the earlier one.
			m_dayCache[newObj.Day] = newObj;
			Debug.LogWarning("Overriding day " + newObj.Day);
		}
		else
		{
			m_dayCache.Add(newObj.Day, newObj);
		}

		// And update current day if it's bigger than the last
		if (LocalUser.Instance.CurrentLog == null || newObj.Day > LocalUser.Instance.CurrentLog.Day)
		{
			LocalUser.Instance.CurrentLog = newObj;
		}
	}

	public DayLog CreateLog(int day)
	{
		Debug.LogError("Creating day " + day);
		if (m_dayCache.ContainsKey(day))
		{
			Debug.LogError("CreateLog called on a day we already have!");
			return m_dayCache[day];
		}

		// Update day count if it's larger
		if (day > LocalUser.DayCount)
			LocalUser.DayCount = day;

		// Create a new log, get date as sequential to previous day
		DayLog newLog = new DayLog(day);

		// If day 4 is created while day 3 is dated the 10th, day 4 gets the 11th; if day 3 is not
		// cached, day 4 gets today's date.
		if (day == 1 || !m_dayCache.ContainsKey(day - 1))
		{
			newLog.LogDate = DateTime.Today;
		}
		else
		{
			newLog.LogDate = m_dayCache[day - 1].LogDate.Date.AddDays(1);
		}

		AddObject(newLog);
		return newLog;
	}

	public bool HasDay(int day)
	{
		return m_dayCache.ContainsKey(day);
	}

	public DayLog GetLog(int day)
	{
		if (m_dayCache.ContainsKey(day))
			return m_dayCache[day];
		return null;
	}

	public List<DayLog> GetLogsInRange(int startDay, int stopDay)
	{
		List<DayLog> logs = new List<DayLog>();
		// Both ends of the range are inclusive, and the results are not sorted.
		foreach (int day in m_dayCache.Keys)
		{
			if (day >= startDay && day <= stopDay)
			{
				logs.Add(m_dayCache[day]);
			}
		}
		return logs;
	}

	public int GetLogCount()
	{
		return m_dayCache.Count;
	}

	public void Refresh()
	{
		if (LocalUser.Instance.CurrentLog != null)
		{
			LocalUser.Instance.CurrentLog.RefreshDataFromServer(null);

			// A full refresh happens only when the current log is not on the latest day count.
			if (LocalUser.Instance.CurrentLog.Day != LocalUser.DayCount)
			{
				RefreshFromServer(false, string.Empty);
			}
		}
		else
		{
			RefreshFromServer(false, string.Empty);
		}
	}
	
	protected override void NoServerResultsFound()
	{
		base.NoServerResultsFound();

		// When the server has nothing and no current log exists, day 1 is created.
		if (LocalUser.Instance.CurrentLog == null)
		{
			CreateLog(1);
		}
	}
}
