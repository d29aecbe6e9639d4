namespace IXMELIO
{
  namespace TRI
  {
    internal partial class CLR_Mutex
    {
      public CLR_Mutex() {}
    }
  }
}
