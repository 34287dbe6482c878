/*
 * Writes a header row and one row per inner array to Export.csv in Unity's persistent data folder,
 * replacing any earlier file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class CsvExporter
{
    private static string RemoveEndCharacter(string text, bool newLine = false)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        // Drops the trailing comma added after each value: headings A and B build "A,B," and are
        // written as "A,B".
        string toReturn = text.Remove(text.Length - 1);

        if (newLine)
        {
            toReturn += Environment.NewLine;
        }

        return toReturn;
    }

    public static void CreateCsvReport(string[] headings, string[][] values)
    {
        string filePath = Path.Combine(Application.persistentDataPath, "Export.csv");

        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

        using (StreamWriter writer = File.CreateText(filePath))
        {
            string lineText = string.Empty;

            // write headings

            foreach (string heading in headings)
            {
                lineText += string.Format("{0},", heading);
            }

            writer.WriteLine(RemoveEndCharacter(lineText));

            lineText = string.Empty;

            // Each inner array is its own row, so rows may have different numbers of columns; an
            // empty inner array writes an empty line.
            foreach (string[] teamValues in values)
            {
                foreach (string value in teamValues)
                {
                    lineText += string.Format("{0},", value);
                }

                writer.WriteLine(RemoveEndCharacter(lineText));

                lineText = string.Empty;
            }
        }
    }
}
