using System;
using System.Collections.Generic;
using TorvaRa;
using Parse;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#region Supporting Classes
[Serializable]
public class DialogueComponent
{
	public DialoguePanel.Expressions expression;
	public string text;
	public string term;
	public bool modal;

	public Translation.KeyWordReplacement[] keywords;

	/// <summary>
	/// Counts as having text if either a term or a raw text is set.
	/// </summary>
	public bool HasText { get { return !(string.IsNullOrEmpty(term) && string.IsNullOrEmpty(text)); } }

	/// <summary>
	/// Add available keywords to the Dialog Component for query replacement.
	/// </summary>
	public void AddKeywords(Translation.KeyWordReplacement[] keywords)
	{
		//if there are no existing keywords, then set our keywords to the provided keywords.
		if (this.keywords == null || this.keywords.Length < 1)
		{
			// The passed array itself is kept, so later changes to it show up here.
			this.keywords = keywords;
			return;
		}

		var keywordsList = new List<Translation.KeyWordReplacement>();
		keywordsList.AddRange(this.keywords);
		//we want to make sure that we aren't overwriting an existing keyword.
		foreach (Translation.KeyWordReplacement newKeyword in keywords)
		{
			if (!keywordsList.Exists(x => x.key == newKeyword.key))
				keywordsList.Add(newKeyword);
		}

		this.keywords = keywordsList.ToArray();
	}

	/// <summary>
	/// Replacement is plain substring replacement in array order, so an earlier value can contain a
	/// later key and be replaced again.
	/// </summary>
	public string Text(string termFormat = "")
	{
		string text = GetTranslation(termFormat);

		// replace query terms
		if (keywords != null && keywords.Length > 0)
		{
			foreach (var keyWord in keywords)
			{
				text = text.Replace(keyWord.key, keyWord.value);
			}
		}
		return text;
	}

	/// <summary>
	/// Lookup order: explicit term, then text alone when there is no termFormat, then termFormat
	/// alone when there is no text, then termFormat combined with text.
	/// </summary>
	string GetTranslation(string termFormat = "")
	{
		if (!string.IsNullOrEmpty(term))
		{
			return Translation.Get(term);
		}

		if (string.IsNullOrEmpty(termFormat))
		{
			MKLog.Log("Unable to Generate Term from termFormat. using text as fallback.", "purple");
			return Translation.Get(text);
		}

		if (string.IsNullOrEmpty(text))
		{
			MKLog.Log("Term data missing. Attempting to load from termFormat", "purple");
			return Translation.Get(termFormat);
		}

		MKLog.Log("Term data missing. Attempting to load from termFormat and text", "purple");
		return Translation.Get(termFormat, text);
	}
}
#endregion
