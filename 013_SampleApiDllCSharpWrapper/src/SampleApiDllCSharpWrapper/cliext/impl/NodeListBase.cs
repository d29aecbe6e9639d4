using System;
using System.Collections.Generic;
using Microsoft.VisualC.StlClr;
using Microsoft.VisualC.StlClr.Generic;

namespace cliext
{
  namespace impl
  {
    internal class NodeListBase
	    	: NodeListRoot
	    	, ICollection<IXMELIO.CSImgT>
    {
		    public NodeListBase(NodeListBase _Right) : base((IEnumerable<IXMELIO.CSImgT>)_Right)
			    {	// construct by copying _Right
			    }

		    public NodeListBase()
			    {	// construct empty list
			    }

		    int ICollection<IXMELIO.CSImgT>.Count
		    	{	// get size of sequence
		    	get { return (this.size()); }
		    	}

		    bool ICollection<IXMELIO.CSImgT>.IsReadOnly
		    	{
		    	get { return (false); }
		    	}

		    void ICollection<IXMELIO.CSImgT>.CopyTo(IXMELIO.CSImgT[] _Dest, int _First)
		    	{	// copy to array
		    	ListNode _Pnode;
		    	_Pnode = head_node();
		    	int _Off = this.size();

		    	while (0 <= --_Off)
		    		{
		    		_Pnode = _Pnode.prev_node();
		    		_Dest[_First + _Off] = ValueAccess.make_value(ref _Pnode._Myval);
		    		}
		    	}

		    IEnumerator<IXMELIO.CSImgT> IEnumerable<IXMELIO.CSImgT>.GetEnumerator()
		    	{	// return enumerator
		    	return (new ListEnumerator<IXMELIO.CSImgT>(front_node()));
		    	}

		    void ICollection<IXMELIO.CSImgT>.Add(IXMELIO.CSImgT _Val)
		    	{	// add _Val at head
		    	insert_node(head_node(), 1, _Val);
		    	}

		    void ICollection<IXMELIO.CSImgT>.Clear()
		    	{	// clear sequence
		    	this.clear();
		    	}

		    bool ICollection<IXMELIO.CSImgT>.Contains(IXMELIO.CSImgT _Val)
		    	{	// test if _Val is in sequence
		    	for (ListNode _Pnode = front_node(); 
			    	_Pnode != head_node(); _Pnode = _Pnode.next_node())
			    	if (_Val.Equals(_Pnode._Myval))
			    		return (true);	// found _Val
		    	return (false);
		    	}

		    bool ICollection<IXMELIO.CSImgT>.Remove(IXMELIO.CSImgT _Val)
		    	{	// remove first element matching _Val
		    	for (ListNode _Pnode = front_node(); 
			    	_Pnode != head_node(); _Pnode = _Pnode.next_node())
			    	if (_Val.Equals(_Pnode._Myval))
			    		{	// found _Val, delete it
			    		erase_node(_Pnode);
			    		return (true);
			    		}
		    	return (false);
		    	}
    }
  }
}
