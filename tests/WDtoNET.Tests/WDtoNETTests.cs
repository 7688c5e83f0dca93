using System;
using System.Reflection;
using WL;
using Xunit;

// One class: the runtime's state is shared, so these tests run one after another.
public class WDtoNETTests
{
    private static readonly Type Contexte = typeof(Glo).Assembly.GetType("WL.WDtoNETContexte");

    private static int NContexte()
    {
        return (int)Contexte.GetField("m_nContexte", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
    }

    [Fact]
    public void Glo_and_Decript_desencriptan_through_the_context_opened_once()
    {
        Glo.password = "clave";
        Decript decript = new Decript();
        int nContexte = NContexte();
        Assert.NotEqual(-1, nContexte);

        // A second InitContexte keeps the context and its variables.
        Contexte.GetMethod("InitContexte", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        Assert.Equal(nContexte, NContexte());
        Assert.Equal("clave", Glo.password);

        Assert.Equal("texto cifrado", Glo.WDesencriptar("texto cifrado"));
        Assert.Equal("texto cifrado", decript.Desencriptar("texto cifrado"));
    }

    [Fact]
    public void Password_and_Glo_password_are_read_back_each_from_its_own_place()
    {
        Glo.password = "global";
        Decript a = new Decript { Password = "a" };
        Decript b = new Decript { Password = "b" };

        Assert.Equal("a", a.Password);
        Assert.Equal("b", b.Password);
        Assert.Equal("global", Glo.password);
    }
}
