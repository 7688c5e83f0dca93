/*
 * Declares a public class with no members.
 */
namespace VucemDLL.Services
{
    public class EnviarPeticionVucem
    {
    }
}
