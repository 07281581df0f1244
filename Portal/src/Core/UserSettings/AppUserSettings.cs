/*
 * Plain data classes define the serialized user settings: a session with a timestamp and a list of
 * tabs, each holding address, title, main-tab mark and last activation time.
 */
using System;
using System.Collections.Generic;

namespace Portal.Core.UserSettings;

/// <summary>
/// Per-user application state (browser session).
/// </summary>
public class AppUserSettings
{
	public UserSession Session { get; set; }

	public AppUserSettings()
	{
	}
}

public class UserSession
{
	public List<TabData> Tabs { get; set; }
	public DateTime? Timestamp { get; set; }

	public UserSession()
	{
	}
}

public class TabData
{
	public string Url { get; set; }
	public string Title { get; set; }
	public bool? IsMainTab { get; set; }
	public DateTime? LastActive { get; set; }

	public TabData()
	{
	}
}
