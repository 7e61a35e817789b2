// Stand-in for IntelliCAD: model space, paper space, blocks, block inserts and their attributes,
// as views over the shared drawing model (CadModel.CadBlock, CadEntity, CadAttribute).
using System.Collections;
using System.IO;
using System.Linq;
using CadModel;

namespace IntelliCAD
{
    /// <summary>The entities of one block of the drawing, live: deletes and inserts show at once.</summary>
    public class Block : IEnumerable
    {
        internal readonly CadDrawing Drawing;
        internal readonly CadBlock Space;

        internal Block(CadDrawing drawing, CadBlock space)
        {
            Drawing = drawing;
            Space = space;
        }

        public int Count
        {
            get { return Space.Entities.Count; }
        }

        public Entity Item(int index)
        {
            return Entity.For(Drawing, Space, Space.Entities[index]);
        }

        /// <summary>Inserts a block by name, or from a drawing file whose model space becomes its definition.</summary>
        public BlockInsert InsertBlock(Point insertionPoint, string name, double xScale, double yScale, double zScale, double rotation)
        {
            string blockName = name;
            if (File.Exists(name))
            {
                blockName = Path.GetFileNameWithoutExtension(name);
                CadBlock def = Drawing.AddBlock(blockName);
                def.Entities.Clear();
                def.Entities.AddRange(CadDrawing.Open(name).ModelSpace.Entities);
            }
            // The reference is made at the insertion point with unit scale and no rotation,
            // because the scale and rotation arguments are ignored in this stub, and it gets no
            // attributes even when the definition has attribute definitions, unlike the host,
            // which applies both and adds attributes from them.
            CadEntity e = Drawing.AddBlockReference(Space, blockName, insertionPoint.ToArray());
            return (BlockInsert)Entity.For(Drawing, Space, e);
        }

        public IEnumerator GetEnumerator()
        {
            return Space.Entities.Select(e => Entity.For(Drawing, Space, e)).ToList().GetEnumerator();
        }
    }

    public class ModelSpace : Block
    {
        internal ModelSpace(CadDrawing drawing)
            : base(drawing, drawing.ModelSpace)
        {
        }

        public Layout Layout
        {
            get { return new Layout(Drawing, Drawing.Layouts.First(l => l.BlockName == Space.Name)); }
        }
    }

    public class PaperSpace : Block
    {
        internal PaperSpace(CadDrawing drawing)
            : base(drawing, drawing.PaperSpace)
        {
        }

        public Layout Layout
        {
            get { return new Layout(Drawing, Drawing.Layouts.First(l => l.BlockName == Space.Name)); }
        }
    }

    public class Entity
    {
        internal readonly CadDrawing Drawing;
        internal readonly CadBlock Owner;
        internal readonly CadEntity Data;

        internal Entity(CadDrawing drawing, CadBlock owner, CadEntity data)
        {
            Drawing = drawing;
            Owner = owner;
            Data = data;
        }

        internal static Entity For(CadDrawing drawing, CadBlock owner, CadEntity data)
        {
            return data.Kind == "BlockReference" ? new BlockInsert(drawing, owner, data) : new Entity(drawing, owner, data);
        }

        /// <summary>"BlockInsert" for a block reference, else the kind of entity.</summary>
        public string EntityName
        {
            get { return Data.Kind == "BlockReference" ? "BlockInsert" : Data.Kind; }
        }

        public void Delete()
        {
            Owner.Entities.Remove(Data);
        }
    }

    public class BlockInsert : Entity
    {
        internal BlockInsert(CadDrawing drawing, CadBlock owner, CadEntity data)
            : base(drawing, owner, data)
        {
        }

        public string Name
        {
            get { return Data.Name; }
        }

        public bool HasAttributes
        {
            get { return Data.Attributes.Count > 0; }
        }

        public Attributes GetAttributes()
        {
            return new Attributes(Data);
        }

        public Point InsertionPoint
        {
            get { return new Point(Data.Point); }
        }
    }

    public class Attributes
    {
        private readonly CadEntity owner;

        internal Attributes(CadEntity owner)
        {
            this.owner = owner;
        }

        public int Count
        {
            get { return owner.Attributes.Count; }
        }

        public Attribute Item(int index)
        {
            return new Attribute(owner.Attributes[index]);
        }
    }

    public class Attribute
    {
        private readonly CadAttribute data;

        internal Attribute(CadAttribute data)
        {
            this.data = data;
        }

        public string TagString
        {
            get { return data.Tag; }
        }

        public string TextString
        {
            get { return data.Text; }
            set { data.Text = value; }
        }

        public Point InsertionPoint
        {
            get { return new Point(data.Point); }
        }
    }

    /// <summary>The drawing's block table; the code only keeps it in a property.</summary>
    public class Blocks
    {
    }

    /// <summary>The drawing's layer table; the code only keeps it in a property.</summary>
    public class Layers
    {
    }
}
