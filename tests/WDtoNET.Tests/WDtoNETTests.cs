/*
 * Sets Glo.password and checks that Glo.WDesencriptar and Decript.Desencriptar return this text
 * unchanged.
 */
using WL;
using Xunit;

public class WDtoNETTests
{
    [Fact]
    public void Glo_y_Decript_desencriptan_por_la_biblioteca()
    {
        Glo.password = "clave";
        Assert.Equal("clave", Glo.password);
        Assert.Equal("texto cifrado", Glo.WDesencriptar("texto cifrado"));
        Assert.Equal("texto cifrado", new Decript().Desencriptar("texto cifrado"));
    }
}
