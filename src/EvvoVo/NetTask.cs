/*
 * One unit of network work; Networking keeps calling Step until it returns false.
 */
namespace EvvoVo
{
    public interface NetTask
    {
        bool Step();
    }
}
