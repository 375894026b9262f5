/*
 * Builds a color palette with an octree. Each added pixel walks down from the root, choosing a
 * child by one bit each of red, green and blue per level, and its channels are summed into a leaf
 * below level compBits. Interior nodes are pushed onto per-level linked stacks in reducibleNodes.
 * ReduceColors pops the deepest one and folds its children into it, which lowers the leaf count.
 * GetColors then reads each leaf's average color in tree order.
 */
namespace MyLib.Pix32
{
    public class ColorQuantizer
    {
        /// <summary>
        /// Sums and refCount only grow while the node is a leaf or when its children are folded
        /// into it. next chains nodes that share a reducibleNodes stack.
        /// </summary>
        class Node
        {
            public int refCount;
            public long sumRed;
            public long sumGreen;
            public long sumBlue;
            public bool isLeaf;
            public Node[] children = new Node[8];
            public Node next;

            public Node(bool isLeaf, Node next)
            {
                this.isLeaf = isLeaf;
                this.next = next;
            }
        }

        Node tree;
        int leafCount;

        /// <summary>
        /// Stack heads indexed by the parent's level: a child created under a level-L node is
        /// pushed at index L. The root also sits at index 0.
        /// </summary>
        Node[] reducibleNodes = new Node[8];
        int compBits;
        int leafLimit;

        public ColorQuantizer(int compBits)
            : this(compBits, 4096)
        {

        }

        public ColorQuantizer(int compBits, int leafLimit)
        {
            this.compBits = compBits;
            this.leafLimit = leafLimit;

            tree = new Node(false, reducibleNodes[0]);
            reducibleNodes[0] = tree;
        }

        public void AddColor(Pixel pixel)
        {
            AddColor(pixel, tree, 0);
        }

        public unsafe void ProcessImage(Surface s)
        {
            Pixel* pixels = s.Scan0;

            for (int y = 0; y < s.Height; ++y)
            {
                for (int x = 0; x < s.Width; ++x)
                {
                    AddColor(pixels[x]);
                }

                // Reducing between rows keeps the leaf count at or below leafLimit after each row,
                // though it can exceed the limit while a row is being added.
                while (leafCount > leafLimit)
                {
                    ReduceColors();
                }

                // Stride is added to a Pixel pointer, so it counts Pixel elements rather than
                // bytes.
                pixels += s.Stride;
            }
        }

        public void ReduceColors(int maxColors)
        {
            while (leafCount > maxColors)
            {
                ReduceColors();
            }
        }

        public int GetColorCount()
        {
            return leafCount;
        }

        public Pixel[] GetColors()
        {
            Pixel[] colors = new Pixel[leafCount];
            int index = 0;
            GetColorsInternal(tree, colors, null, ref index);
            return colors;
        }

        public void GetColors(out Pixel[] colors, out int[] refCounts)
        {
            colors = new Pixel[leafCount];
            refCounts = new int[leafCount];
            int index = 0;
            GetColorsInternal(tree, colors, refCounts, ref index);
        }

        private void AddColor(Pixel pixel, Node node, int level)
        {
            if (node.isLeaf)
            {
                node.refCount++;
                node.sumRed += pixel.R;
                node.sumGreen += pixel.G;
                node.sumBlue += pixel.B;
            }
            else
            {
                // The child index takes bit (7 - level) of R, G and B as bits 2, 1 and 0. For
                // R=200, G=100, B=30 at level 0 only R has bit 7 set, giving 4. The shift stays
                // non-negative only while compBits is at most 7.
                int shift = 7 - level;
                int index = ((pixel.R >> shift & 1) << 2) +
                            ((pixel.G >> shift & 1) << 1) +
                            ((pixel.B >> shift & 1));
                if (node.children[index] == null)
                {
                    // A child made at level compBits is a leaf and is counted once here. Shallower
                    // children are interior and go on their level's stack.
                    if (level == compBits)
                    {
                        node.children[index] = new Node(true, null);
                        leafCount++;
                    }
                    else
                    {
                        node.children[index] = new Node(false, reducibleNodes[level]);
                        reducibleNodes[level] = node.children[index];
                    }
                }

                AddColor(pixel, node.children[index], level + 1);
            }
        }

        private void ReduceColors()
        {
            // Scans from the deepest stack upward. Nodes in stack compBits - 1 have only leaf
            // children, so the finest color groups merge first.
            int level = compBits - 1;
            for (; level >= 0 && (reducibleNodes[level] == null); --level)
            {
            }

            Node node = reducibleNodes[level];
            reducibleNodes[level] = node.next;

            // Each present child's sums move into the node, and each removed child takes one off
            // leafCount. The node then counts as one leaf, so folding 3 leaves lowers the count by
            // 2.
            for (int i = 0; i < 8; ++i)
            {
                Node child = node.children[i];
                if (child != null)
                {
                    node.sumRed += child.sumRed;
                    node.sumGreen += child.sumGreen;
                    node.sumBlue += child.sumBlue;
                    node.refCount += child.refCount;
                    node.children[i] = null;
                    leafCount--;
                }
            }

            node.isLeaf = true;
            leafCount++;
        }

        private void GetColorsInternal(Node node, Pixel[] colors, int[] refCounts, ref int index)
        {
            if (node.isLeaf)
            {
                // Leaves with no pixels are skipped. Every other leaf writes its average color
                // with alpha 255, and leaves are visited in child-index order.
                if (node.refCount > 0)
                {
                    colors[index].A = 255;
                    colors[index].R = (byte)(node.sumRed / node.refCount);
                    colors[index].G = (byte)(node.sumGreen / node.refCount);
                    colors[index].B = (byte)(node.sumBlue / node.refCount);
                    if (refCounts != null)
                    {
                        refCounts[index] = node.refCount;
                    }

                    ++index;
                }
            }
            else
            {
                for (int i = 0; i < 8; ++i)
                {
                    if (node.children[i] != null)
                    {
                        GetColorsInternal(node.children[i], colors, refCounts, ref index);
                    }
                }
            }
        }
    }
}
