/*
 * Self-checks for the bit helpers, the node graph logic and the slab-based PropAllocator, run in
 * sequence by testsMain. Each graph test builds a new World, installs it as
 * PiperMain.p.game.world, adds nodes from connection point prototypes, links points with
 * NodeLogic.connect or disconnect, and calls NodeLogic.updateIfNeeded before reading the
 * satisfied, consuming, currentItemType and distanceFromProducer results. The first failing assert
 * throws, which stops testsMain before the remaining tests and the success log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

unsafe public static class Tests {
    /// <summary>
    /// Shared AllocatorContext passed to every addNode and allocate call; testsMain creates it
    /// before any test runs, so a test called on its own gets whatever the field held before.
    /// </summary>
    private static AllocatorContext allocator;
    /// <summary>
    /// Throws a bare Exception with a fixed message, so the stack trace, not the text, shows which
    /// check failed.
    /// </summary>
    public static void assert(bool b) {
        if (!b) {
            throw new Exception("assert failed");
        }
    }
    public static void testOneOutput()
    {
        World w;
        // Each test starts from a new World installed as the game's current world, so nodes from
        // an earlier test are not in it.
        PiperMain.p.game.world = w = new World();

        // w.get turns the handle from addNode into a Node pointer. A node whose only point is an
        // Output with a static Spark type produces on its own.
        Node* n1 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Output,
                staticItemType = FluidPrototypeId.Spark,
            },
        }, allocator));

        // Results are read only after updateIfNeeded; every test calls it after each change to the
        // graph.
        NodeLogic.updateIfNeeded(w);

        // A lone Output node is satisfied with no links, and its point reports Spark as
        // currentItemType.
        assert(n1->satisfied);
        // Point-level flags live on the connection point, reached by passing the result of
        // getConnectionPoint to w.get.
        assert(w.get(n1->getConnectionPoint(0))->satisfied);
        assert(w.get(n1->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Spark);
    }

    public static void testOneInputOneOutput()
    {
        World w;
        PiperMain.p.game.world = w = new World();

        Node* n1 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Output,
                staticItemType = FluidPrototypeId.Spark,
            },
        }, allocator));

        Node* n2 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Input,
                staticItemType = FluidPrototypeId.Spark,
            },
        }, allocator));

        NodeLogic.updateIfNeeded(w);

        // An Input with nothing attached stays unsatisfied, on the node and on its point.
        assert(!n2->satisfied);
        assert(!w.get(n2->getConnectionPoint(0))->satisfied);

        // n1's output 0 feeds n2's input 0, and both carry Spark, so after the update the input
        // and its node become satisfied.
        NodeLogic.connect(w, n1->getConnectionPoint(0), n2->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(w);

        assert(n2->satisfied);
        assert(w.get(n2->getConnectionPoint(0))->satisfied);
    }

    /// <summary>
    /// An IntermediateConnection node has no type of its own and passes on whatever reaches it.
    /// Feeding point 0 satisfies both of its points, while the input on n3 waits for its own link.
    /// </summary>
    public static void testIntermediate()
    {
        World w;
        PiperMain.p.game.world = w = new World();

        Node* n1 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Output,
                staticItemType = FluidPrototypeId.Spark,
            },
        }, allocator));

        Node* n2 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
        }, allocator));

        Node* n3 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Input,
                staticItemType = FluidPrototypeId.Spark,
            },
        }, allocator));

        // Only the producer side of n2 is linked at first.
        NodeLogic.connect(w, n1->getConnectionPoint(0), n2->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(w);

        assert(n2->satisfied);
        assert(w.get(n2->getConnectionPoint(0))->satisfied);
        assert(w.get(n2->getConnectionPoint(1))->satisfied);
        assert(!n3->satisfied);
        assert(!w.get(n3->getConnectionPoint(0))->satisfied);

        // Linking the intermediate's second point to n3 completes the chain from producer through
        // intermediate to input; n2's flags must stay as they were.
        NodeLogic.connect(w, n2->getConnectionPoint(1), n3->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(w);

        assert(n2->satisfied);
        assert(w.get(n2->getConnectionPoint(0))->satisfied);
        assert(w.get(n2->getConnectionPoint(1))->satisfied);
        assert(n3->satisfied);
        assert(w.get(n3->getConnectionPoint(0))->satisfied);
    }

    /// <summary>
    /// Same chain as testIntermediate, but the producer emits Exo. The intermediate takes on Exo at
    /// both points, while the Spark input at the end stays unsatisfied even once linked.
    /// </summary>
    public static void testIntermediateWrongType()
    {
        World w;
        PiperMain.p.game.world = w = new World();

        Node* n1 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Output,
                staticItemType = FluidPrototypeId.Exo,
            },
        }, allocator));

        Node* n2 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
        }, allocator));

        Node* n3 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Input,
                staticItemType = FluidPrototypeId.Spark,
            },
        }, allocator));

        NodeLogic.connect(w, n1->getConnectionPoint(0), n2->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(w);

        assert(n2->satisfied);
        assert(w.get(n2->getConnectionPoint(0))->satisfied);
        // Exo reaching point 0 is passed through to point 1 unchanged.
        assert(w.get(n2->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Exo);
        assert(w.get(n2->getConnectionPoint(1))->satisfied);
        assert(w.get(n2->getConnectionPoint(1))->currentItemType == FluidPrototypeId.Exo);
        assert(!n3->satisfied);
        assert(!w.get(n3->getConnectionPoint(0))->satisfied);

        // The mismatched link must not change the intermediate's Exo state either.
        NodeLogic.connect(w, n2->getConnectionPoint(1), n3->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(w);

        assert(n2->satisfied);
        assert(w.get(n2->getConnectionPoint(0))->satisfied);
        assert(w.get(n2->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Exo);
        assert(w.get(n2->getConnectionPoint(1))->satisfied);
        assert(w.get(n2->getConnectionPoint(1))->currentItemType == FluidPrototypeId.Exo);
        assert(!n3->satisfied);
        assert(!w.get(n3->getConnectionPoint(0))->satisfied);
    }

    /// <summary>
    /// A node with two Inputs of different types is satisfied only when both inputs are; each point
    /// is judged on its own.
    /// </summary>
    public static void testMakeASandwich()
    {
        World w;
        PiperMain.p.game.world = w = new World();

        Node* n1 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Output,
                staticItemType = FluidPrototypeId.Spark,
            },
        }, allocator));

        Node* n2 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Output,
                staticItemType = FluidPrototypeId.Exo,
            },
        }, allocator));

        Node* n3 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Input,
                staticItemType = FluidPrototypeId.Spark,
            },
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Input,
                staticItemType = FluidPrototypeId.Exo,
            },
        }, allocator));

        NodeLogic.connect(w, n1->getConnectionPoint(0), n3->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(w);

        // After only the Spark link, point 0 is satisfied and point 1 is not, so the node is not.
        assert(!n3->satisfied);
        assert(w.get(n3->getConnectionPoint(0))->satisfied);
        assert(!w.get(n3->getConnectionPoint(1))->satisfied);

        NodeLogic.connect(w, n2->getConnectionPoint(0), n3->getConnectionPoint(1));
        NodeLogic.updateIfNeeded(w);

        assert(n3->satisfied);
        assert(w.get(n3->getConnectionPoint(0))->satisfied);
        assert(w.get(n3->getConnectionPoint(1))->satisfied);
    }

    /// <summary>
    /// Both connect calls name the input-side point first, yet the update orients the links from
    /// the producer. distanceFromProducer counts hops: 0 at n1's output, 1 at n3 point 0 across the
    /// link, 2 at n3 point 1 through the node, 3 at n2's input.
    /// </summary>
    public static void testConnectionDirection()
    {
        World w = PiperMain.p.game.world = new World();

        Node* n1 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Output,
                staticItemType = FluidPrototypeId.Spark,
            },
        }, allocator));

        Node* n2 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Input,
                staticItemType = FluidPrototypeId.Spark,
            },
        }, allocator));

        Node* n3 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
        }, allocator));

        NodeLogic.connect(w, n2->getConnectionPoint(0), n3->getConnectionPoint(1));
        NodeLogic.connect(w, n3->getConnectionPoint(0), n1->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(w);

        assert(w.get(n1->getConnectionPoint(0))->distanceFromProducer == 0);

        assert(w.get(n3->getConnectionPoint(0))->distanceFromProducer == 1);
        assert(w.get(n3->getConnectionPoint(1))->distanceFromProducer == 2);

        assert(w.get(n2->getConnectionPoint(0))->distanceFromProducer == 3);

        // directedConnections holds exactly the two links, each as a ConnectionPair with the
        // producer-side point first. Contains compares a newly built pair by ConnectionPair
        // equality.
        assert(w.directedConnections.Count == 2);
        assert(w.directedConnections.Contains(new ConnectionPair(w, n1->getConnectionPoint(0), n3->getConnectionPoint(0))));
        assert(w.directedConnections.Contains(new ConnectionPair(w, n3->getConnectionPoint(1), n2->getConnectionPoint(0))));
    }

    /// <summary>
    /// Intermediates with no producer upstream report distanceFromProducer as -1, the value for a
    /// point no producer reaches.
    /// </summary>
    public static void testUnsatisfiedIntermediates()
    {
        World w;
        PiperMain.p.game.world = w = new World();

        Node* n1 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
        }, allocator));

        Node* n2 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
        }, allocator));

        NodeLogic.connect(w, n1->getConnectionPoint(1), n2->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(w);
        assert(n1->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(n1->getConnectionPoint(1).p->distanceFromProducer == -1);
        assert(n2->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(n2->getConnectionPoint(1).p->distanceFromProducer == -1);

        // n3 has an Output, but its Spark input is unconnected, and the asserts below expect -1 on
        // that Output too, so here it does not count as a producer.
        Node* n3 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Input,
                staticItemType = FluidPrototypeId.Spark,
            },
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Output,
                staticItemType = FluidPrototypeId.Aether,
            },
        }, allocator));

        NodeLogic.connect(w, n1->getConnectionPoint(0), n3->getConnectionPoint(1));
        NodeLogic.updateIfNeeded(w);
        assert(n1->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(n1->getConnectionPoint(1).p->distanceFromProducer == -1);
        assert(n2->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(n2->getConnectionPoint(1).p->distanceFromProducer == -1);
        assert(n3->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(n3->getConnectionPoint(1).p->distanceFromProducer == -1);
    }

    /// <summary>
    /// consuming differs from satisfied. Points on a chain fed by a producer are satisfied, but
    /// they are marked consuming only once an Input at the end draws from the chain.
    /// </summary>
    public static void testIsConsuming()
    {
        World w;
        PiperMain.p.game.world = w = new World();

        Node* n1 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Output,
                staticItemType = FluidPrototypeId.Spark,
            },
        }, allocator));

        Node* n2 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
        }, allocator));

        Node* n3 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
        }, allocator));

        Node* n4 = w.get(NodeLogic.addNode(w, new List<ConnectionPointPrototype>() {
            new ConnectionPointPrototype() {
                connectionType = ConnectionPointType.Input,
                staticItemType = FluidPrototypeId.Spark,
            },
        }, allocator));

        // Producer feeding two intermediates in a row, with the last point left open.
        NodeLogic.connect(w, n1->getConnectionPoint(0), n2->getConnectionPoint(0));
        NodeLogic.connect(w, n2->getConnectionPoint(1), n3->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(w);

        assert(w.get(n1->getConnectionPoint(0))->satisfied);
        assert(!w.get(n1->getConnectionPoint(0))->consuming);

        assert(w.get(n2->getConnectionPoint(0))->satisfied);
        assert(!w.get(n2->getConnectionPoint(0))->consuming);
        assert(w.get(n2->getConnectionPoint(1))->satisfied);
        assert(!w.get(n2->getConnectionPoint(1))->consuming);

        assert(w.get(n3->getConnectionPoint(0))->satisfied);
        assert(!w.get(n3->getConnectionPoint(0))->consuming);
        assert(w.get(n3->getConnectionPoint(1))->satisfied);
        assert(!w.get(n3->getConnectionPoint(1))->consuming);

        assert(!w.get(n4->getConnectionPoint(0))->satisfied);
        assert(!w.get(n4->getConnectionPoint(0))->consuming);

        // Linking the open end to n4's Spark input turns consuming on for every point from the
        // producer to the input.
        NodeLogic.connect(w, n3->getConnectionPoint(1), n4->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(w);

        assert(w.get(n1->getConnectionPoint(0))->satisfied);
        assert(w.get(n1->getConnectionPoint(0))->consuming);

        assert(w.get(n2->getConnectionPoint(0))->satisfied);
        assert(w.get(n2->getConnectionPoint(0))->consuming);
        assert(w.get(n2->getConnectionPoint(1))->satisfied);
        assert(w.get(n2->getConnectionPoint(1))->consuming);

        assert(w.get(n3->getConnectionPoint(0))->satisfied);
        assert(w.get(n3->getConnectionPoint(0))->consuming);
        assert(w.get(n3->getConnectionPoint(1))->satisfied);
        assert(w.get(n3->getConnectionPoint(1))->consuming);

        assert(w.get(n4->getConnectionPoint(0))->satisfied);
        assert(w.get(n4->getConnectionPoint(0))->consuming);

        // disconnect takes a single point and removes the link at n3 point 0. n1 and n2 stay
        // satisfied but lose consuming, and everything from n3 onward loses both.
        NodeLogic.disconnect(w, n3->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(w);

        assert(w.get(n1->getConnectionPoint(0))->satisfied);
        assert(!w.get(n1->getConnectionPoint(0))->consuming);

        assert(w.get(n2->getConnectionPoint(0))->satisfied);
        assert(!w.get(n2->getConnectionPoint(0))->consuming);
        assert(w.get(n2->getConnectionPoint(1))->satisfied);
        assert(!w.get(n2->getConnectionPoint(1))->consuming);

        assert(!w.get(n3->getConnectionPoint(0))->satisfied);
        assert(!w.get(n3->getConnectionPoint(0))->consuming);
        assert(!w.get(n3->getConnectionPoint(1))->satisfied);
        assert(!w.get(n3->getConnectionPoint(1))->consuming);

        assert(!w.get(n4->getConnectionPoint(0))->satisfied);
        assert(!w.get(n4->getConnectionPoint(0))->consuming);
    }

    /// <summary>
    /// A new PropAllocator comes with at least two free slabs. allocate hands out the first and
    /// then the second, and free clears allocated, so tryGet returns null for freed handles; after
    /// both are freed, the slots are handed out again in the same order.
    /// </summary>
    public static void testSlabAllocator()
    {
        PropAllocator a = new PropAllocator();
        assert(a.slabs.size >= 2);
        Prop* first = a.slabs.get(0);
        assert(!first->slabHeader.allocated);
        Prop* second = a.slabs.get(1);
        assert(!second->slabHeader.allocated);

        // allocate slot1 propally
        PropHandle h1 = a.allocate(allocator);
        assert(a.get(h1) == first);
        assert(first->slabHeader.allocated);
        // slabHeader.index is one more than the position given to slabs.get: 1 for slab 0, 2 for
        // slab 1.
        assert(first->slabHeader.index == 1);

        // allocate slot2 propally
        PropHandle h2 = a.allocate(allocator);
        assert(a.get(h2) == second);
        assert(second->slabHeader.allocated);
        assert(second->slabHeader.index == 2);

        // deallocate after stuff allocated in the slabs
        a.free(h1);
        a.free(h2);

        assert(a.tryGet(h1) == null);
        assert(a.tryGet(h2) == null);
        assert(!first->slabHeader.allocated);
        assert(!second->slabHeader.allocated);

        // pointers should still be the same as two slots should still be at the fron of the free list, in inverse order
        PropHandle h3 = a.allocate(allocator);
        assert(a.get(h3) == first);
        assert(first->slabHeader.allocated);
        assert(first->slabHeader.index == 1);

        PropHandle h4 = a.allocate(allocator);
        assert(a.get(h4) == second);
        assert(second->slabHeader.allocated);
        assert(second->slabHeader.index == 2);
    }

    /// <summary>
    /// Sets each of the 32 bits alone, checks that only that bit reads true, then clears it so x is
    /// 0 again; i = 31 sets the int's sign bit.
    /// </summary>
    public static void testBit32()
    {
        int x = 0;
        for (int i = 0; i < 32; i++) {
            Bit.set(ref x, i, true);

            for (int j = 0; j < 32; j++) {
                if (i == j) assert(Bit.get(x, j));
                else        assert(!Bit.get(x, j));
            }
            Bit.set(ref x, i, false);
        }
    }

    /// <summary>
    /// The same walk over the 8 bits of a byte, using the byte overloads of Bit.set and Bit.get.
    /// </summary>
    public static void testBit8()
    {
        byte x = 0;
        for (int i = 0; i < 8; i++) {
            Bit.set(ref x, i, true);

            for (int j = 0; j < 8; j++) {
                if (i == j) assert(Bit.get(x, j));
                else        assert(!Bit.get(x, j));
            }
            Bit.set(ref x, i, false);
        }
    }

    public static void testsMain(string[] args)
    {
        // The shared allocator must exist before any test that adds nodes or allocates props.
        allocator = new AllocatorContext();

        // The bit tests come first because they touch no World.
        testBit32();
        testBit8();

        testOneOutput();
        testOneInputOneOutput();
        testIntermediate();
        testIntermediateWrongType();
        testMakeASandwich();

        testUnsatisfiedIntermediates();
        testConnectionDirection();
        testIsConsuming();

        testSlabAllocator();

        // Clears the global world so the last test's World does not stay installed as the game's
        // world.
        PiperMain.p.game.world = null;

        Debug.Log("all tests passed successfully!");
    }
}
