/*
 * Holds a schema object's position and size on the design surface. Every property setter writes
 * into a single Rectangle and then reports the change through
 * SchemaManager.NotifyDesignTimeInfoChanged, passing the Owner object. SetBounds writes all four
 * values without any notification.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;
using C1.Data.SchemaObjects;

namespace C1.Data.Designer
{
  public class DesignTimeInfo
  {
    private Rectangle _bounds;
    private object _ownerObject;

    /// <summary>
    /// Writes straight into the rectangle, so it sends no change notification and skips the
    /// clamping that Left and Top apply.
    /// </summary>
    public void SetBounds(int left, int top, int width, int height)
    {
      _bounds.X = left;
      _bounds.Y = top;
      _bounds.Width = width;
      _bounds.Height = height;
    }
    internal object Owner
    {
      get
      {
        return _ownerObject;
      }
      set
      {
        _ownerObject = value;
      }
    }
    public int Left
    {
      get
      {
        return _bounds.X;
      }
      set
      {
        // Clamps to the range -32768..32768, so setting 40000 stores 32768. Width and Height have
        // no such limit.
        if (value > 32768)
          value = 32768;
        if (value < -32768)
          value = -32768;
        _bounds.X = value;
        SchemaManager.NotifyDesignTimeInfoChanged(this.Owner);
      }
    }
    public int Top
    {
      get
      {
        return _bounds.Y;
      }
      set
      {
        if (value > 32768)
          value = 32768;
        if (value < -32768)
          value = -32768;
        _bounds.Y = value;
        SchemaManager.NotifyDesignTimeInfoChanged(this.Owner);
      }
    }
    public int Width
    {
      get
      {
        return _bounds.Width;
      }
      set
      {
        _bounds.Width = value;

        SchemaManager.NotifyDesignTimeInfoChanged(this.Owner);
      }
    }
    public int Height
    {
      get
      {
        return _bounds.Height;
      }
      set
      {
        _bounds.Height = value;
        SchemaManager.NotifyDesignTimeInfoChanged(this.Owner);
      }
    }
    public int Right
    {
      get
      {
        return _bounds.Right;
      }
    }
    public int Bottom
    {
      get
      {
        return _bounds.Bottom;
      }
    }

    

  }
}
