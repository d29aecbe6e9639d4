namespace cliext
{
  namespace impl
  {
    internal class NodeListCore
	    	: NodeListBase
    {
		    public NodeListCore(NodeListCore _Right) : base(_Right)
			    {	// construct by copying _Right
			    }

		    public NodeListCore()
			    {	// construct empty list
			    }
    }
  }
}
