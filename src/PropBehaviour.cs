/*
 * Base component that links a world prop, reached through propHandle, to its scene object. It
 * collects the node bodies and item sockets under the object on first access and sets up node
 * bodies and machine parts on reset. FixedUpdate refreshes sockets and parts through
 * updateVisualisation. Tooltip calls are dispatched through the prop's prototype entry. The static
 * helpers build a shared layout: a heading row with name and description, an optional status
 * badge, and Inputs and Outputs lists. updateFluidOnlyNeedTooltip rewrites those list elements in
 * place, so it depends on the exact elements the add helpers created.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public abstract class PropBehaviour : MonoBehaviour, TooltipProvider
{
	/// <summary>
	/// Assigned at runtime by code outside this class and not saved with the object.
	/// </summary>
	[System.NonSerialized]
	public PropHandle propHandle;
	[System.NonSerialized]
	public readonly PropPrototypeId PropPrototypeId;

	/// <summary>
	/// A flag rather than a null check marks that the search has run, so it happens once per
	/// instance, and children added later are not picked up.
	/// </summary>
	private bool _myNodeBodiesInitialized;
	private List<NodeBody> _myNodeBodies;
	public List<NodeBody> myNodeBodies
	{
		get
		{
			if(!_myNodeBodiesInitialized)
			{
				_myNodeBodiesInitialized=true;
				// Disabled children are included and the order is fixed, so an index into this
				// list is stable and can serve as the node index given to setup.
				_myNodeBodies=gameObject.getComponentsInChildrenFixedOrderIncludingDisabled<NodeBody>();
			}
			return _myNodeBodies;
		}
	}

	private bool _myItemSocketsInitialized;
	private List<ItemSocket> _myItemSockets;
	public List<ItemSocket> myItemSockets
	{
		get
		{
			if(!_myItemSocketsInitialized)
			{
				_myItemSocketsInitialized=true;
				_myItemSockets=gameObject.getComponentsInChildrenFixedOrderIncludingDisabled<ItemSocket>();
			}
			return _myItemSockets;
		}
	}

	/// <summary>
	/// Set in the inspector; reset and update both iterate it directly, so it must hold an array,
	/// even an empty one.
	/// </summary>
	public MachinePart[] parts;

	protected PropBehaviour(PropPrototypeId propPrototypeId)
	{
		PropPrototypeId=propPrototypeId;
	}

	public virtual void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		for(int i=0;i<myNodeBodies.Count;i++)
		{
			// Each node body receives its owner and its position in myNodeBodies as its index.
			myNodeBodies[i].setup(this,i);
		}

		foreach(MachinePart part in parts)
		{
			part.resetVisualization();
		}
	}

	public void FixedUpdate()
	{
		// Visual refresh runs on the fixed physics step rather than once per rendered frame.
		updateVisualisation();
	}

	public virtual void updateVisualisation()
	{
		foreach(ItemSocket socket in myItemSockets)
		{
			socket.UpdateVisuals();
		}

		foreach(MachinePart part in parts)
		{
			part.updateVisualization();
		}
	}

	public virtual void Update()
	{
		// Empty by default; subclasses override it for per-frame work such as refreshing sockets.
		return;
	}

	public unsafe TooltipElement createTooltip()
	{
		// Dispatches by the prop's prototypeId through the prototype table, not by the runtime
		// type of this component.
		return PropPrototypes.instance[propHandle.p->prototypeId].createTooltip(propHandle);
	}

	public unsafe void updateTooltip(TooltipElement tooltip)
	{
		PropPrototypes.instance[propHandle.p->prototypeId].updateTooltip(propHandle,tooltip);
	}

	public static TooltipElement baseStaticCreateTooltip(PropHandle propHandle)
	{
		TooltipElement tooltip=new TooltipElement();
		addBasePropElements(propHandle,tooltip);
		return tooltip;
	}

	public static void baseStaticUpdateTooltip(PropHandle propHandle,TooltipElement tooltip)
	{
		// The base layout holds only static name and description text, so there is nothing to
		// refresh.
		return;
	}

	public static unsafe void addBasePropElements(PropHandle propHandle,TooltipElement tooltip)
	{
		PropPrototype propPrototype=PropPrototypes.instance[propHandle.p->prototypeId];

		// A prototype named "None" gets no heading row, so addActiveStatusTooltip only works for
		// props whose prototype has a real name.
		if(propPrototype.name!="None")
		{
			VisualElement heading=new VisualElement();
			heading.AddToClassList("tooltip-heading-row");
			Label name=new Label {
				name="heading",
				text=propPrototype.name,
			};
			name.AddToClassList("hudtext-large");
			heading.Add(name);
			tooltip.Add(heading);

			if(propPrototype.description!=null)
			{
				Label description=new Label {
					name="description",
					text=propPrototype.description,
				};
				description.AddToClassList("hudtext");
				tooltip.Add(description);
			}
		}
	}
	
	/// <summary>
	/// Must run after addBasePropElements, because it finds the heading row by class and adds the
	/// badge there; the badge stays "Inactive" until an update sets it.
	/// </summary>
	public static void addActiveStatusTooltip(TooltipElement tooltip)
	{
		StatusElement statusLabel=new StatusElement {
			name="satisfied",
			status="Inactive",
		};
		statusLabel.SetCorrectness(false);
		tooltip.Q(null,"tooltip-heading-row").Add(statusLabel);
	}

	/// <summary>
	/// Adds a rule line plus the same "Inputs:" header that addFluidOnlyNeedTooltip writes when
	/// includeHeader is true.
	/// </summary>
	public static void addNeedsSectionHeader(TooltipElement tooltip)
	{
		VisualElement spacer=new VisualElement();
		spacer.AddToClassList("tooltip-rule");
		tooltip.Add(spacer);
		Label needsHeader=new Label {
			text="Inputs:",
		};
		needsHeader.AddToClassList("hudtext");
		needsHeader.AddToClassList("tooltip-section-header");
		tooltip.Add(needsHeader);
	}
	/// <summary>
	/// Adds one status element for each input point that has a required fluid. If any output point
	/// has a fluid, it then adds a rule, an "Outputs:" header and one element per such output.
	/// Points are visited in connection point order, and updateFluidOnlyNeedTooltip matches
	/// elements to points by that order.
	/// </summary>
	public static unsafe void addFluidOnlyNeedTooltip(PropHandle propHandle,TooltipElement tooltip,bool includeHeader=true)
	{
		Node* node=propHandle.p->getNode(0).p;

		if(includeHeader)
		{
			Label needsHeader=new Label {
				text="Inputs:",
			};
			needsHeader.AddToClassList("hudtext");
			needsHeader.AddToClassList("tooltip-section-header");
			tooltip.Add(needsHeader);
		}

		for(int cpIndex=0;cpIndex<node->connectionPointCount;cpIndex++)
		{
			ConnectionPoint* cp=PiperMain.p.game.world.get(node->getConnectionPoint(cpIndex));
			ConnectionPointType cpType=cp->connectionType;
			// Inputs whose required fluid is None get no element, and outputs are handled in the
			// later passes.
			if(cpType==ConnectionPointType.Input)
			{
				FluidPrototypeId requiredFluid=cp->staticItemType;
				if(requiredFluid!=FluidPrototypeId.None)
				{
					bool connected=cp->connectedTo!=null;
					bool correctFluidConnected=false;
					ConnectionPointStatusElement inputItem=new ConnectionPointStatusElement();
					inputItem.AddToClassList("tooltip-input-item");
					string status="Not Connected";
					if(connected)
					{
						// The input counts as correct only when the connected point currently
						// carries the required fluid; a connection carrying any other fluid reads
						// "Wrong Fluid".
						correctFluidConnected=PiperMain.p.game.world.get(cp->connectedTo)->currentItemType==requiredFluid;
						status=correctFluidConnected ? "Connected" : "Wrong Fluid";
					}
					inputItem.direction=cpType.ToString();
					inputItem.fluid=requiredFluid.ToString();
					inputItem.msg=status;
					inputItem.SetCorrectness(connected&&correctFluidConnected);
					tooltip.Add(inputItem);
				}
			}
		}

		// This first pass only decides whether an Outputs section is needed, so a node whose
		// outputs all have fluid None gets no header or rule.
		bool hasOutputs=false;
		for(int cpIndex=0;cpIndex<node->connectionPointCount;cpIndex++)
		{
			ConnectionPoint* cp=PiperMain.p.game.world.get(node->getConnectionPoint(cpIndex));
			if(cp->connectionType==ConnectionPointType.Output&&cp->staticItemType!=FluidPrototypeId.None)
			{
				hasOutputs=true;
				break;
			}
		}
		if(hasOutputs)
		{
			VisualElement spacer=new VisualElement();
			spacer.AddToClassList("tooltip-rule");
			tooltip.Add(spacer);
			Label outputsHeader=new Label {
				text="Outputs:",
			};
			outputsHeader.AddToClassList("hudtext");
			outputsHeader.AddToClassList("tooltip-section-header");
			tooltip.Add(outputsHeader);

			for(int cpIndex=0;cpIndex<node->connectionPointCount;cpIndex++)
			{
				ConnectionPoint* cp=PiperMain.p.game.world.get(node->getConnectionPoint(cpIndex));
				if(cp->connectionType==ConnectionPointType.Output)
				{
					bool outputOn=PropLogic.outputPointSatisfied(PiperMain.p.game.world,cp);
					FluidPrototypeId outputItem=cp->staticItemType;
					if(outputItem!=FluidPrototypeId.None)
					{
						ConnectionPointStatusElement outputStatus=new ConnectionPointStatusElement();
						outputStatus.AddToClassList("tooltip-output-item");
						outputStatus.direction=cp->connectionType.ToString();
						outputStatus.fluid=outputItem.ToString();
						outputStatus.msg=outputOn ? "Active" : "Inactive";
						outputStatus.SetCorrectness(outputOn);
						tooltip.Add(outputStatus);
					}
				}
			}
		}
	}

	/// <summary>
	/// True when every input with a required fluid is connected to a point currently carrying that
	/// fluid. Inputs with fluid None are ignored, so a node without such inputs counts as
	/// satisfied.
	/// </summary>
	private static unsafe bool isNodeSatisfied(Node* node)
	{
		for(int cpIndex=0;cpIndex<node->connectionPointCount;cpIndex++)
		{
			ConnectionPoint* cp=PiperMain.p.game.world.get(node->getConnectionPoint(cpIndex));
			if(cp->connectionType==ConnectionPointType.Input&&cp->staticItemType!=FluidPrototypeId.None)
			{
				if(cp->connectedTo==null)
				{
					return false;
				}
				if(PiperMain.p.game.world.get(cp->connectedTo)->currentItemType!=cp->staticItemType)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Refreshes the elements made by addFluidOnlyNeedTooltip without rebuilding them. It walks the
	/// points in the same order with the same filters and advances a separate index into the
	/// queried element lists. The number of matching points must therefore be the same as when the
	/// tooltip was created.
	/// </summary>
	public static unsafe void updateFluidOnlyNeedTooltip(PropHandle propHandle,TooltipElement tooltip)
	{
		Node* node=propHandle.p->getNode(0).p;

		//Update input fluids.
		List<ConnectionPointStatusElement> inputStatuses=tooltip.Query<ConnectionPointStatusElement>(null,"tooltip-input-item").ToList();
		int inputStatusIndex=0;
		for(int cpIndex=0;cpIndex<node->connectionPointCount;cpIndex++)
		{
			ConnectionPoint* cp=PiperMain.p.game.world.get(node->getConnectionPoint(cpIndex));
			ConnectionPointType cpType=cp->connectionType;
			if(cpType==ConnectionPointType.Input)
			{
				FluidPrototypeId requiredFluid=cp->staticItemType;
				if(requiredFluid!=FluidPrototypeId.None)   //Input.
				{
					string statusString="Not Connected";
					bool connected=cp->connectedTo!=null;
					bool correctFluidConnected=false;
					if(connected)
					{
						if(requiredFluid!=FluidPrototypeId.None)   //Input.
						{
							correctFluidConnected=PiperMain.p.game.world.get(cp->connectedTo)->currentItemType==requiredFluid;
							statusString=correctFluidConnected ? "Connected" : "Wrong Fluid";
						}
					}
					inputStatuses[inputStatusIndex].direction=cpType.ToString();
					inputStatuses[inputStatusIndex].fluid=requiredFluid.ToString();
					inputStatuses[inputStatusIndex].SetCorrectness(connected&&correctFluidConnected);
					inputStatuses[inputStatusIndex].msg=statusString;
					inputStatusIndex++;
				}
			}
		}

		//Update outputs, if there are any.
		List<ConnectionPointStatusElement> outputStatuses=tooltip.Query<ConnectionPointStatusElement>(null,"tooltip-output-item").ToList();
		// No output elements means creation found no fluid outputs, so this pass is skipped.
		if(outputStatuses.Count>0)
		{
			// The input counter is reset and reused as the index into the output elements.
			inputStatusIndex=0;
			for(int cpIndex=0;cpIndex<node->connectionPointCount;cpIndex++)
			{
				ConnectionPoint* cp=PiperMain.p.game.world.get(node->getConnectionPoint(cpIndex));
				if(cp->connectionType==ConnectionPointType.Output&&cp->staticItemType!=FluidPrototypeId.None)
				{
					bool outputOn=PropLogic.outputPointSatisfied(PiperMain.p.game.world,cp);
					outputStatuses[inputStatusIndex].msg=outputOn ? "Active" : "Inactive";
					outputStatuses[inputStatusIndex].SetCorrectness(outputOn);
					inputStatusIndex++;
				}
			}
		}
	}
}
