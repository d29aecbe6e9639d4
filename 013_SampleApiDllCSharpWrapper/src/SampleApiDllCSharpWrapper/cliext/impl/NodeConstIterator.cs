using System;
using Microsoft.VisualC.StlClr.Generic;
using std;
using cliext.impl;

namespace cliext
{
  internal struct NodeConstIterator : IBidirectionalIterator<IXMELIO.CSImgT>
  {
    internal ListNode _Mynode;
    public NodeConstIterator(ListNode _Node) 
    {
      _Mynode = _Node;
    }
    public int get_bias()
    {
      return (0);
    }
    public Object get_node()
    {
      return (_Mynode);
    }
    public bool valid()
    {
      return (container() != null);
    }
    public Object container()
    {
      return (_Mynode == null ? null : _Mynode.container());
    }
    public void Advance()
    {
      _Mynode = _Mynode.next_node();
    }
    public bool equal_to(IInputIterator<IXMELIO.CSImgT> _Right)
    {
      if (container() == null
        || container() != _Right.container())
        throw(new ArgumentException());

      return (get_bias() == _Right.get_bias()
        && get_node() == _Right.get_node());
    }

    public void Retreat()
    {
      _Mynode = _Mynode.prev_node();
    }

    #region valueRefImplementationOnlyUsedForInsertInvocation

    ref IXMELIO.CSImgT IOutputIterator<IXMELIO.CSImgT>.get_ref()
    {
      throw new System.InvalidOperationException();
    }

    int IBaseIterator<IXMELIO.CSImgT>.get_bias()
    {
      return get_bias();
    }

    Object IBaseIterator<IXMELIO.CSImgT>.get_node()
    {
      return get_node();
    }

    bool IBaseIterator<IXMELIO.CSImgT>.valid()
    {
      return valid();
    }

    Object IBaseIterator<IXMELIO.CSImgT>.container()
    {
      return container();
    }

    void IBaseIterator<IXMELIO.CSImgT>.next()
    {
      Advance();
    }

    bool IInputIterator<IXMELIO.CSImgT>.equal_to(IInputIterator<IXMELIO.CSImgT> _Right)
    {
      return equal_to(_Right);
    }

    void IBidirectionalIterator<IXMELIO.CSImgT>.prev()
    {
      Retreat();
    }
    #endregion valueRefImplementationOnlyUsedForInsertInvocation
  }
}
