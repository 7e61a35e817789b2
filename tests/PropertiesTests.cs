/*
 * Tests for the static Properties settings loader. Each test writes XML through Settings, calls
 * Properties.Load, and then reads the static fields and the Get and GetInt lookups. Properties
 * keeps static state across tests, and every test reuses the same file.
 */
using System;
using System.IO;
using iutility;
using Xunit;

public class PropertiesTests
{
    /// <summary>
    /// Overwrites the same temp file on every call, so each Load reads only the most recent XML.
    /// </summary>
    static string Settings(string xml)
    {
        string file = Path.Combine(Path.GetTempPath(), "btests-settings.xml");
        File.WriteAllText(file, xml);
        return file;
    }

    [Fact]
    public void Load_SetsStaticDefaults_ThenGetGetIntClear()
    {
        // Set to the opposite of what the XML holds, so the asserts prove Load assigned them.
        Properties.TKOPPLAVALUE = false;
        Properties.LOG_NEED_DEBUG = true;
        Properties.HOST_ADDRESS = null;
        // The XML mixes a comment, a nested LOG/DIR element and a CDATA value, so the asserts
        // check that the nested names join as LOG_DIR and that the ampersands survive.
        Properties.Load(Settings(@"<IxdeRoTELE>
  <!-- standardvärden -->
  <TSCALEFACTORVALUE>250</TSCALEFACTORVALUE>
  <TKOPPLAVALUE>1</TKOPPLAVALUE>
  <LOG_NEED_DEBUG>0</LOG_NEED_DEBUG>
  <LOG_MAX_FILES>5</LOG_MAX_FILES>
  <LOG><DIR>C:\Logg</DIR></LOG>
  <HOST_ADDRESS><![CDATA[http://tele/?a=1&b=2]]></HOST_ADDRESS>
</IxdeRoTELE>"));
        Assert.Equal("250", Properties.TSCALEFACTORVALUE);
        Assert.True(Properties.TKOPPLAVALUE);
        Assert.False(Properties.LOG_NEED_DEBUG);
        Assert.Equal(5, Properties.LOG_MAX_FILES);
        Assert.Equal(@"C:\Logg", Properties.LOG_DIR);
        Assert.Equal("http://tele/?a=1&b=2", Properties.HOST_ADDRESS);
        Assert.Equal(250, Properties.GetInt("TSCALEFACTORVALUE"));
        Assert.Equal(@"C:\Logg", Properties.Get("LOG_DIR"));

        // After Clear, Get returns "" rather than null for a key it no longer holds.
        Properties.Clear();
        Assert.Equal("", Properties.Get("LOG_DIR"));
    }

    [Fact]
    public void Load_AttributeKeys_EnvAndValue_FirstValueWins()
    {
        // The ENV attribute's value prefixes the field names, so VALUE fills TTEXTSTYLEVALUE; the
        // later plain element with the same name does not replace it.
        Properties.Load(Settings(@"<IxdeRoTELE>
  <Text VALUE=""ROMANS"" ENV=""TTEXTSTYLE"" />
  <TTEXTSTYLEVALUE>GJSVAG05</TTEXTSTYLEVALUE>
</IxdeRoTELE>"));
        Assert.Equal("ROMANS", Properties.TTEXTSTYLEVALUE);
        Assert.Equal("TTEXTSTYLE", Properties.TTEXTSTYLEENV);
        Assert.Equal("TTEXTSTYLE", Properties.Get("TextENV"));
        Assert.Equal("ROMANS", Properties.Get("TextVALUE"));

        // A second Load replaces TextVALUE, so first-wins holds only within one file.
        Properties.Load(Settings(@"<IxdeRoTELE><Text VALUE=""GJSVAG05"" /></IxdeRoTELE>"));
        Assert.Equal("GJSVAG05", Properties.Get("TextVALUE"));
    }

    [Fact]
    public void Load_MissingFileAndBadXml()
    {
        string missing = Path.Combine(Path.GetTempPath(), "btests-saknas.xml");
        File.Delete(missing);
        SystemException e = Assert.Throws<SystemException>(() => Properties.Load(missing));
        Assert.Equal("HTWPCE002", e.Message);

        // The unclosed root fails XML parsing, which comes out as a different message than a
        // missing file.
        e = Assert.Throws<SystemException>(() => Properties.Load(Settings("<IxdeRoTELE><TTEXTHOJDVALUE>1.8</IxdeRoTELE>")));
        Assert.Equal("HTWPCE003", e.Message);
    }
}
