using System;
using Microsoft.VisualC.StlClr.Generic;
using std;

namespace cliext
{
  namespace impl
  {
    internal class ListNode : INode<IXMELIO.CSImgT>
    {	// node for doubly-linked list
		    public IBidirectionalContainer<IXMELIO.CSImgT> _Mycont;
		    public ListNode _Head;	// pointer to head node
		    public ListNode _Next;	// pointer to successor node
		    public ListNode _Prev;	// pointer to predecessor node
		    public IXMELIO.CSImgT _Myval;	// the stored value

		    public ListNode(IBidirectionalContainer<IXMELIO.CSImgT> _Owner)
			    {	// construct and link node to head
			    this._Mycont = _Owner;
			    }

		    public IBidirectionalContainer<IXMELIO.CSImgT>
			    container()
			    {	// return owning container
			    return (_Head == null ? null : _Head._Mycont);
			    }

		    public bool is_head()
			    {	// return true if head node
			    return (this._Mycont != null);
			    }

	    public ListNode next_node()
		    {	// return pointer to next node
		    if (this == _Head || _Head == null)
			    throw(new System.InvalidOperationException());
		    return (this._Next);
		    }

		    public ListNode prev_node()
		    {	// return pointer to previous node
		    if (this._Head == this._Prev || _Head == null)
			    throw(new System.InvalidOperationException());
		    return (this._Prev);
		    }

		    public virtual IXMELIO.CSImgT _Value
			    {	// assign designated value
				    set {
				    if (this == this._Head || this._Head == null)
					    throw new System.InvalidOperationException();
				    this._Myval = value; }
		    }

	    #region explicitInterfaceImplementation_ignoreIntelliSenceReplaceable
	    IBidirectionalContainer<IXMELIO.CSImgT> INode<IXMELIO.CSImgT>.container()
	      {
	        return container();
	      }

	      bool INode<IXMELIO.CSImgT>.is_head()
	      {
	        return is_head();
	      }

	      INode<IXMELIO.CSImgT> INode<IXMELIO.CSImgT>.next_node()
	      {
	        return next_node();
	      }

	      INode<IXMELIO.CSImgT> INode<IXMELIO.CSImgT>.prev_node()
	      {
	        return prev_node();
	      }

	    #endregion explicitInterfaceImplementation_ignoreIntelliSenceReplaceable
    }
  }
}
