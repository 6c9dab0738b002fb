/*
 * Shared base for chat message views. Configure stores id, timestamp, type and the self flag, and
 * each subclass calls it first. Refresh shows the message's age relative to a caller-supplied
 * time. Escape stops user text from being read as rich-text tags. ReconvertFont switches child
 * Text components to a configured fallback font when their font lacks a needed glyph.
 */
using RalteNex;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class ClansPopupChatMessageBase : MonoBehaviour
{
    public long id { get; private set; }
    public DateTime timestampUtc { get; private set; }
    public Text timeText;
    public bool self;
    public int messageType;

    public void Configure(long id, DateTime timestampUtc, int messageType, bool self)
    {
        this.timestampUtc = timestampUtc;
        this.id = id;
        this.messageType = messageType;
        this.self = self;
    }

    public void Refresh(DateTime nowUtc)
    {
        // Elapsed seconds are truncated. Under 60 shows "Now", 60 to 3599 uses a single time
        // component, and 3600 or more uses the full time format.
        int elapsed = (int)(nowUtc - timestampUtc).TotalSeconds;
        if (elapsed < 60) 
        {
            timeText.text = RalteNex.Localization.GetMessage("ClansPopupChatMessage.Now");
        } 
        else if (elapsed < 3600)
        {
            timeText.text = Utilities.MakeTimeOneComponent(elapsed);
        } 
        else 
        {
            timeText.text = Utilities.MakeTime(elapsed);
        }
    }
    
    public static string Escape(string message)
    {
        // A zero-width space after each '<' stops "<b>" from being parsed as a tag. Newlines
        // become spaces so the message stays on one line, and null becomes an empty string.
        return (message ?? string.Empty).Replace("<", "<\u200B").Replace('\n', ' ');
    }
    
    public void ReconvertFont()
    {
        var fontConfiguration = Resources.Load("Configuration/PPDefaultFontConfiguration",
            typeof(PPDefaultFontConfiguration)) as PPDefaultFontConfiguration;
        // Without the configuration asset, no font is changed.
        if (fontConfiguration == null)
            return;
        
        var componentsList = GetComponentsInChildren<Text>();
        foreach (var component in componentsList)
        {
            var str = component.text;
            // Strips Unicode control and format characters, including the zero-width space that
            // Escape inserts, before testing glyphs, so they alone don't force a font swap. Only
            // this local copy is stripped; the Text keeps its content.
            str = Regex.Replace(str, @"\p{C}+", string.Empty);
            
            for (var i = 0; i < str.Length; i++)
            {
                if (component.font.HasCharacter(str[i]) == false)
                {
                    var font = Resources.Load("Fonts/" + fontConfiguration.fontName) as Font;
                    if (font)
                    {
                        component.font = font;
                        component.lineSpacing = fontConfiguration.lineSpacing;
                        component.fontSize = fontConfiguration.fontSize;
                        component.fontStyle = fontConfiguration.fontStyle;
                    }
                    else
                    {
                        Debug.LogError("Reconvert Font Error");
                    }
                    
                    // Stops at the first missing glyph, so each component is switched or logged at
                    // most once.
                    break;
                }
            }
        }
    }
}
