/*
 * Image list adding clear and empty helpers; disposing just empties it.
 */
using System;
using System.Collections.Generic;
namespace cliext
{
  internal class ImageDataList : List<IXMELIO.CSImgT>, IDisposable
  {
    public void clear() { Clear(); }
    public bool empty() { return Count == 0; }
    public void Dispose() { Clear(); }
  }
}
