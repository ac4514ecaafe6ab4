using System;

/// <summary>
/// One entry of the news page: a title, a description and a link to more.
/// </summary>
public class FNewsItem
{
	public string Title { get; protected set; }

	public string Description { get; protected set; }

	public string URL { get; protected set; }

	public FNewsItem(string title, string description, string url)
	{
		Title = title;
		Description = description;
		URL = url;
	}
}
