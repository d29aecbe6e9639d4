using std;

namespace cliext
  {	// generic_container two-way list BASE ITERATOR WRAPPER
internal class ValueAccess
  {
  public static IXMELIO.CSImgT make_value(ref IXMELIO.CSImgT _Val)
    {	// return value
    return (_Val);
    }
  public static void unmake_value(ref IXMELIO.CSImgT val) { }
  }
}
