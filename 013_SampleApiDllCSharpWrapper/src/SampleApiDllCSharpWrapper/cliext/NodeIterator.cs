using System;
using Microsoft.VisualC.StlClr.Generic;
using cliext.impl;

namespace cliext
{
  internal struct NodeIterator : IBidirectionalIterator<IXMELIO.CSImgT>
  {
    internal ListNode _Mynode;

    public NodeIterator(ContainerBidirectionalIterator<IXMELIO.CSImgT> _Right)
    {
      _Mynode = (ListNode)_Right.get_node();
    }

    public NodeIterator(ListNode _Node)
    {
      _Mynode = _Node;
    }

    public void op_Implicit(ref ContainerBidirectionalIterator<IXMELIO.CSImgT> p)
    {	// convert
      p = new ContainerBidirectionalIterator<IXMELIO.CSImgT>((INode<IXMELIO.CSImgT>)_Mynode);
    }

    public int get_bias()
    {
      return (0);
    }

    public Object get_node()
    {	// get node pointer
      return (_Mynode);
    }

    public bool valid()
    {	// test if iterator is valid
      return (container() != null);
    }

    public Object container()
    {	// return owning container
      return (_Mynode == null ? null : _Mynode.container());
    }

    public void Advance()
    {	// increment
      _Mynode = _Mynode.next_node();
    }

    public bool equal_to(ref NodeIterator _Right)
    {	// test for iterator equality
      if (container() == null
        || container() != _Right.container())
        throw new ArgumentException();
      return (get_bias() == _Right.get_bias()
        && get_node() == _Right.get_node());
    }

    public bool equal_to(IInputIterator<IXMELIO.CSImgT> _Right)
    {	// test for iterator equality
      if (container() == null
        || container() != _Right.container())
        throw new ArgumentException();
      return (get_bias() == _Right.get_bias()
        && get_node() == _Right.get_node());
    }

    public void Retreat()
    {	// decrement
      _Mynode = _Mynode.prev_node();
    }

    public static NodeIterator op_Increment(ref NodeIterator _Left)
    {	// preincrement
      _Left.Advance();
      return (_Left);
    }

    public bool op_Equality(ref NodeIterator _Right)
    {	// test for iterator equality
      return (equal_to(ref _Right));
    }

    public bool op_Inequality(ref NodeIterator _Right)
    {	// test for iterator inequality
      return (!op_Equality(ref _Right));
    }

    public static NodeIterator op_Decrement(ref NodeIterator _Left)
    {	// predecrement
      _Left.Retreat();
      return (_Left);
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

    ref IXMELIO.CSImgT IOutputIterator<IXMELIO.CSImgT>.get_ref()
    {	// return designated value
      return ref _Mynode._Myval;
    }

    void IBidirectionalIterator<IXMELIO.CSImgT>.prev()
    {
      Retreat();
    }
  }
}
