/*
 * Declares a settable delegate property of the given protocol type.
 */
namespace CALTADEX.Kit
{
    public interface IDelegator<TProtocol>
    {
        TProtocol @delegate { get; set; }
    }
}
