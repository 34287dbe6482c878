/*
 * Thin wrapper over the I2 Localization LocalizationManager. Terms may carry string.Format
 * placeholders, which are filled from optional parameters before lookup. Get returns the
 * translation, or the formatted term itself when none exists, and Has reports whether a
 * translation exists. Nested helpers build Panel/Common terms from strings or enum names.
 */
using System;
using I2.Loc;
using System.Linq;
using UnityEngine;

public static class Translation
{
    public static string Get(string term, params object[] parameters)
    {
        string madeTerm = MakeTerm(term, parameters);
        string value;
        if(!LocalizationManager.TryGetTranslation(madeTerm, out value))
        {
            value = madeTerm;
        }

        return value;
    }

    public static bool Has(string term, params object[] parameters)
    {
        string madeTerm = MakeTerm(term, parameters);
        string value;
        return LocalizationManager.TryGetTranslation(madeTerm, out value);
    }

    private static string MakeTerm(string term, params object[] parameters)
    {
        if(parameters == null || parameters.Length == 0)
        {
            return term;
        }
        // With parameters present the term acts as a format string. For example,
        // Panel/Common/Term/{0} with Close becomes Panel/Common/Term/Close.
        return string.Format(term, parameters);
    }

    public static string[] GetTermsList(string term)
    {
        return LocalizationManager.GetTermsList(term).ToArray();
    }

    public static string[] GetTranslationList(string term)
    {
        string[] terms = GetTermsList(term);
        for(int i = 0; i < terms.Length; ++i)
        {
            // Each term is replaced in place by its translation, or stays as the term itself when
            // none exists.
            terms[i] = Get(terms[i]);
        }
        return terms;
    }

    public class KeyWordReplacement
    {
        public string key;
        public string value;
    }

    public static class PanelCommon
    {
        private const string term = "Panel/Common/Term/{0}";
        public static string Get(string commonTerm)
        {
            return Translation.Get(term, commonTerm);
        }
    }

    public static class PanelCommonEnum<T> where T : struct, IConvertible
    {
        public static string Get(T commonEnum)
        {
            // The generic constraint cannot require an enum, so non-enum structs are rejected here
            // at run time.
            if(!typeof(T).IsEnum)
            {
                throw new System.ArgumentException("T must be an enumerated value");
            }

            return Translation.PanelCommon.Get(Enum.GetName(typeof(T), commonEnum));
        }
    }
}
