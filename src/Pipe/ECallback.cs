/*
 * Holds the base number, 100, that the callback classes add their offsets to.
 */
namespace seldanix.Pipe
{
    class ECallback
    {

public const int k_SgCallbacksUser =100;


};

}
