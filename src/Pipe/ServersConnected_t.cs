/*
 * Three callback records, each with a triggered flag and a fixed id equal to the base plus an
 * offset, giving 101, 102 and 103. The failure record and the disconnect record also carry an
 * integer result.
 */
namespace seldanix.Pipe
{
    class ServersConnected_t 
    {

   public bool triggered;

    public int k_iCallback 
   {

            get 
            {
              return ECallback.k_SgCallbacksUser+1;
            }
            
       }
    }




    class ServerConnectFailure_t
    {

   public bool triggered;
   public int result;
   

    public int k_iCallback 
   {

            get 
            {
              return ECallback.k_SgCallbacksUser+2;
            }
            
       }
    }

    class ServersDisconnected_t
    {

   public bool triggered;
   public int result;

   

    public int k_iCallback 
   {

            get 
            {
              return ECallback.k_SgCallbacksUser+3;
            }
            
       }
    }


}
