using System;
using System.Reflection;
using Excelogger;
using LoggerGraphControl;
using Xunit;

public class TranslationTests
{
    [Fact]
    public void EveryLanguageFillsEveryText()
    {
        Translation translation = Translation.Instance;
        try
        {
            foreach (Translation.LanguageName language in Enum.GetValues(typeof(Translation.LanguageName)))
            {
                translation.CurrentLanguage = language;
                foreach (PropertyInfo property in typeof(Translation).GetProperties())
                {
                    object value = property.GetValue(translation);
                    if (property.PropertyType == typeof(string))
                        Assert.False(string.IsNullOrEmpty((string)value), language + " " + property.Name);
                    else if (property.PropertyType == typeof(string[]))
                        Assert.All((string[])value, text => Assert.False(string.IsNullOrEmpty(text), language + " " + property.Name));
                }
                Assert.Equal(15, translation.L_Types.Length);
                Assert.Equal(6, translation.L_Channels.Length);
                Assert.Equal(4, translation.L_CJs.Length);
                Assert.Equal(Enum.GetValues(typeof(GraphInterval.GraphXIncrement)).Length, translation.L_GraphIntervals.Length);
                Assert.Contains(Units.Instance.UnitString, translation.L_ExternalCJ);
                Assert.Contains("1.5", translation.L_EnterRange(1.5f, 60, "{0:F1}"));
                Assert.Contains("60.0", translation.L_EnterRange(1.5f, 60, "{0:F1}"));
                Assert.False(string.IsNullOrEmpty(translation.L_FormatDateTime(new DateTime(2026, 12, 13, 21, 30, 0))));
            }
        }
        finally
        {
            translation.CurrentLanguage = Translation.LanguageName.English;
        }
    }

    [Fact]
    public void UnitsConvertToAndFromFahrenheitAndScaleSpansWithoutTheOffset()
    {
        Units units = Units.Instance;
        Assert.True(units.IsDegC);
        Assert.Equal(100f, units.Format(100));
        units.Toggle();
        try
        {
            Assert.Equal("°F", units.UnitString);
            Assert.Equal(212f, units.Format(100));
            Assert.Equal(100f, units.DeFormat(212));
            Assert.Equal(18f, units.FormatDiff(10));
            Assert.Equal(10f, units.DeFormatDiff(18));
        }
        finally
        {
            units.Toggle();
        }
    }
}
