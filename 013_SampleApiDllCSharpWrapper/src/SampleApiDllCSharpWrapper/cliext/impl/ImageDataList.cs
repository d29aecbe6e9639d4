using System;
using Microsoft.VisualC.StlClr;
using Microsoft.VisualC.StlClr.Generic;
namespace cliext
{
  internal class ImageDataList : cliext.impl.NodeListCore
  {
    public ImageDataList(ImageDataList _Right) : base(_Right) {}
    public ImageDataList() : base() {}
    public override Object Clone()
    {
      return (new ImageDataList(this));
    }
  }
}
