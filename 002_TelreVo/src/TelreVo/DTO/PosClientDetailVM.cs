/*
 * Carries one value, an application log size, as text.
 */
namespace TelreVo.DTO
{
    public class PosClientDetailVM
    {
        public string AppLogSize { get; set; }
    }
}
