/*
 * Supplies one animated character to a host through the IGMChara contract. It reports a fixed
 * size, name, colour, icon and sound, and provides an image for each animation frame. Initialize
 * loads every bitmap from the assembly's embedded resources into frame arrays. It must run before
 * any image method, because those methods index the arrays directly. The host then polls the image
 * methods once per frame. Door, walk, talk and stand animations each keep their own counter field,
 * so each call advances that animation by one step, and the caller sets the order and pace.
 */
namespace GMPSugitaro
{
using System;
using System.Resources;
using System.Reflection;
using System.Drawing;
using System.IO;
using GMPlugin;

public class GMsgChara  : IGMChara, IDisposable
  {
    private int m_nStartX;
    private int m_nEndX;
    private int m_nStartY;
    private int m_nEndY;
    /// <summary>
    /// Index into the eight-frame walk arrays, shared by MoveAppear and MoveDisappear. Initialize
    /// resets it to 0.
    /// </summary>
    private int m_nCharaSequence;
    /// <summary>
    /// Shared by OpenDoorImage and CloseDoorImage, wrapped at 8 before each read and reset by
    /// Initialize.
    /// </summary>
    private int m_nDoorSequence;
    /// <summary>
    /// The talk counter wraps at 12 and the stand counter at 32. Initialize resets neither, so
    /// these cycles carry on across calls to it.
    /// </summary>
    private int m_nTalkSequence;
    private int m_nStandSequence;
    private Image[] m_hArrayImageDoor;
    private Image[] m_hArrayImageRChara;
    private Image[] m_hArrayImageLChara;
    private Image[] m_hArrayImageTLKChara;
    private Image[] m_hArrayImageCharStand;
    private Image m_hImageCharaStand;
    private Image m_hImageDoorBack;
	 
	 
    public GMsgChara()
    {	
	  m_nCharaSequence = 0;
	  m_nDoorSequence = 0;
	  m_nTalkSequence = 0;
	  m_nStandSequence = 0;
    }

    public virtual string Name
    {
      get
      {
        return "顔離杉太郎";
      }
    }

    public virtual int Width
    {
      get
      {
        return 48;
      }
    }

    public virtual int Height
    {
      get
      {
        return 48;
      }
    }

    public virtual int MsgPos
    {
      get
      {
        return 0;
      }
    }

    public virtual Color Opacity
    {
      get
      {
        return Color.Yellow;
      }
    }

    /// <summary>
    /// Builds a new ResourceManager over the '&lt;assembly name&gt;.GMPSugitaro' resources on every
    /// read and casts the 'sugitaro' entry to Icon. The cast throws if that entry holds another
    /// type.
    /// </summary>
    public virtual Icon CharaIcon
    {
      get
      {
        Assembly oMyAssembly = Assembly.GetExecutingAssembly(); 
        ResourceManager oResMan = new ResourceManager(
              oMyAssembly.GetName().Name + ".GMPSugitaro",
              oMyAssembly);
        return ((Icon)oResMan.GetObject("sugitaro"));
      }
    }

    public virtual string FromSuffix
    {
      get
      {
	    return "神拳奥儀";
      }
    }

    public virtual string ToSuffix
    {
      get
      {
		return " IN THE HEAVEN！！";
      }
    }

    /// <summary>
    /// Looks up the 'open' resource the same way as CharaIcon on every read and returns it as a
    /// Stream.
    /// </summary>
    public virtual System.IO.Stream DoorSound
    {
      get
      {
	  System.Reflection.Assembly assem = System.Reflection.Assembly.GetExecutingAssembly();
	  ResourceManager r = 
	    new ResourceManager(assem.GetName().Name + ".GMPSugitaro", assem);
	  return 
	    ((System.IO.Stream)r.GetObject("open"));
      }
    }

    /// <summary>
    /// Resets the walk and door counters, stores the horizontal range and puts the baseline 128
    /// pixels above the bottom of the given height, returning that Y. Example: p_nHeight 600 gives
    /// 472.
    /// </summary>
    public virtual int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight)
    {
      m_nCharaSequence = 0;
      m_nDoorSequence = 0;
      m_nStartX = p_nStartX;
      m_nEndX = p_nEndX;
      m_nEndY = m_nStartY = p_nHeight - 128;
      
      Assembly oMyAssembly = Assembly.GetExecutingAssembly(); 
      ResourceManager oResMan = new ResourceManager(
            oMyAssembly.GetName().Name + ".GMPSugitaro",
            oMyAssembly);

      m_hImageDoorBack = (Image)oResMan.GetObject("backdoor");

      // Resources door1 to door8 fill indices 0 to 7. OpenDoorImage plays them forward and
      // CloseDoorImage plays them backward.
      m_hArrayImageDoor = new Image[8];
      for(int i=0; i<8;i++)
      	m_hArrayImageDoor[i] = (Image)oResMan.GetObject("door" + (i+1));

      // The walk cycle visits frames 000, 001, 002, 001, 000, 003, 004, 003. It passes back
      // through 000 at its midpoint and leads back to it on wrap.
      m_hArrayImageRChara = new Image[8];
      m_hArrayImageRChara[0] = (Image)oResMan.GetObject("sugiwalkR000");
      m_hArrayImageRChara[1] = (Image)oResMan.GetObject("sugiwalkR001");
      m_hArrayImageRChara[2] = (Image)oResMan.GetObject("sugiwalkR002");
      m_hArrayImageRChara[3] = (Image)oResMan.GetObject("sugiwalkR001");
      m_hArrayImageRChara[4] = (Image)oResMan.GetObject("sugiwalkR000");
      m_hArrayImageRChara[5] = (Image)oResMan.GetObject("sugiwalkR003");
      m_hArrayImageRChara[6] = (Image)oResMan.GetObject("sugiwalkR004");
      m_hArrayImageRChara[7] = (Image)oResMan.GetObject("sugiwalkR003");

      // Same frame order facing the other way, used whenever x does not need to grow, including
      // when it already matches.
      m_hArrayImageLChara = new Image[8];
      m_hArrayImageLChara[0] = (Image)oResMan.GetObject("sugiwalk000");
      m_hArrayImageLChara[1] = (Image)oResMan.GetObject("sugiwalk001");
      m_hArrayImageLChara[2] = (Image)oResMan.GetObject("sugiwalk002");
      m_hArrayImageLChara[3] = (Image)oResMan.GetObject("sugiwalk001");
      m_hArrayImageLChara[4] = (Image)oResMan.GetObject("sugiwalk000");
      m_hArrayImageLChara[5] = (Image)oResMan.GetObject("sugiwalk003");
      m_hArrayImageLChara[6] = (Image)oResMan.GetObject("sugiwalk004");
      m_hArrayImageLChara[7] = (Image)oResMan.GetObject("sugiwalk003");

      // Stand alternates the base pose with two variants: base, variant 1, base, variant 2.
      m_hArrayImageCharStand = new Image[4];
      m_hArrayImageCharStand[0] = (Image)oResMan.GetObject("sugitaro000");
      m_hArrayImageCharStand[1] = (Image)oResMan.GetObject("sugistand001");
      m_hArrayImageCharStand[2] = (Image)oResMan.GetObject("sugitaro000");
      m_hArrayImageCharStand[3] = (Image)oResMan.GetObject("sugistand002");
      m_hImageCharaStand = (Image)oResMan.GetObject("sugitaro000");

      m_hArrayImageTLKChara = new Image[2];
      m_hArrayImageTLKChara[0] = (Image)oResMan.GetObject("sugitaro000");
      m_hArrayImageTLKChara[1] = (Image)oResMan.GetObject("sugitaro001");

      return m_nStartY;
    }

    public virtual Image DoorImage(ref System.Drawing.Point p_ptMargin)
    {
      p_ptMargin.X = 0;
      p_ptMargin.Y = 0;
      return m_hArrayImageDoor[0];
    }

    public virtual Image BackgroundDoorImage(ref System.Drawing.Point p_ptMargin)
    {
      p_ptMargin.X = 0;
      p_ptMargin.Y = 0;
      return m_hImageDoorBack;
    }

    /// <summary>
    /// Returns frames 0 to 7 in order, wrapping the counter before the read. Because the counter is
    /// shared, a close started right after a full open begins at frame 7: the counter 8 wraps to 0,
    /// and 7 - 0 gives 7.
    /// </summary>
    public virtual Image OpenDoorImage(ref System.Drawing.Point p_ptMargin)
    {
      p_ptMargin.X = 0;
      p_ptMargin.Y = 0;
      if(m_nDoorSequence == 8)
	m_nDoorSequence = 0;
      return m_hArrayImageDoor[m_nDoorSequence++];
    }

    public virtual Image CloseDoorImage(ref System.Drawing.Point p_ptMargin)
    {
      p_ptMargin.X = 0;
      p_ptMargin.Y = 0;
      if(m_nDoorSequence == 8)
	m_nDoorSequence = 0;
      // 7 - counter plays the frames backward. This relies on the counter being 0 to 7 after the
      // wrap above.
      return m_hArrayImageDoor[7 - m_nDoorSequence++];
    }

    /// <summary>
    /// The -16 draw offset on both axes matches the 16-pixel shift that MoveAppear applies to its
    /// target.
    /// </summary>
    public virtual Image StandAppear(ref System.Drawing.Point p_ptMargin,
				  ref System.Drawing.Point p_ptSecretMargin)
    {
      p_ptMargin.X = -16;
      p_ptMargin.Y = -16;
      p_ptSecretMargin.X = 8;
      p_ptSecretMargin.Y = 8;
      return m_hImageCharaStand;
    }

    /// <summary>
    /// Steps (p_x, p_y) toward the stand point shifted 16 up and left, by at most 4 pixels per axis
    /// per call. Example: from (0,0) with stand (50,40), the target is (34,24). y reaches 24 after
    /// six calls, and x reaches 34 on the ninth, so p_bEnd turns true on the ninth call.
    /// </summary>
    public virtual Image MoveAppear(ref int p_x, ref int p_y,
				    int p_nStandX, int p_nStandY,
				    ref bool p_bEnd,
				    ref System.Drawing.Point p_ptSecretMargin)
    {
      Image hImageChara;
      p_nStandY -= 16;
      p_nStandX -= 16;
      p_ptSecretMargin.Y = 8;
      // Facing right sets the secret margin X to 16, facing left sets it to 0, and Y stays 8.
      if(p_x < p_nStandX)
	{
	  int nMoveX = p_nStandX - p_x;
	  if(nMoveX > 4)
	    nMoveX = 4;
	  p_x= p_x + nMoveX;
	  hImageChara = m_hArrayImageRChara[m_nCharaSequence++];
	  p_ptSecretMargin.X = 16;
	}
      else
	{
	  int nMoveX = p_x - p_nStandX;
	  if(nMoveX > 4)
	    nMoveX = 4;
	  p_x= p_x - nMoveX;
	  hImageChara = m_hArrayImageLChara[m_nCharaSequence++];
	  p_ptSecretMargin.X = 0;
	}

      int nMove = p_y;
      if(nMove < p_nStandY)
	{
	  nMove = p_nStandY - nMove;
	  if(nMove > 4)
	    nMove = 4;
	  p_y= p_y + nMove;
	}
      else
	{
	  nMove = nMove - p_nStandY;
	  if(nMove > 4)
	    nMove = 4;
	  p_y= p_y - nMove;
	}

      // Wrapped after the read, so the walk call after the eighth frame starts again at index 0,
      // whichever Move method makes it.
      if(m_nCharaSequence >= 8)
	m_nCharaSequence = 0;
      
      // The last walk frame is returned even on arrival. p_bEnd is what tells the caller to stop.
      if(p_x == p_nStandX && p_y == p_nStandY)
	{
	  p_bEnd = true;
	  return hImageChara;
	}
      p_bEnd = false;

      return hImageChara;
    }

    /// <summary>
    /// Same stepping toward the door point shifted by 16. It shares the walk counter, so the cycle
    /// continues from where MoveAppear stopped.
    /// </summary>
    public virtual Image MoveDisappear(ref int p_x, ref int p_y,
				    int p_nDoorX, int p_nDoorY,
				    ref bool p_bEnd,
				    ref System.Drawing.Point p_ptSecretMargin)
    {

      Image hImageChara;
      // Y stays 8, while both branches below overwrite X with 16 or 0.
      p_ptSecretMargin.X = 8;
      p_ptSecretMargin.Y = 8;
      p_nDoorX -= 16;
      p_nDoorY -= 16;
      
      if(p_x < p_nDoorX)
	{
	  int nMoveX = p_nDoorX - p_x;
	  if(nMoveX > 4)
	    nMoveX = 4;
	  p_x= p_x + nMoveX;
	  hImageChara = m_hArrayImageRChara[m_nCharaSequence++];
	  p_ptSecretMargin.X = 16;
	}
      else
	{
	  int nMoveX = p_x - p_nDoorX;
	  if(nMoveX > 4)
	    nMoveX = 4;
	  p_x= p_x - nMoveX;
	  hImageChara = m_hArrayImageLChara[m_nCharaSequence++];
	  p_ptSecretMargin.X = 0;
	}
      
      int nMove = p_y;
      if(nMove < p_nDoorY)
	{
	  nMove = p_nDoorY - nMove;
	  if(nMove > 4)
	    nMove = 4;
	  p_y= p_y + nMove;
	}
      else
	{
	  nMove = nMove - p_nDoorY;
	  if(nMove > 4)
	    nMove = 4;
	  p_y= p_y - nMove;
	}
      
      if(m_nCharaSequence >= 8)
	m_nCharaSequence = 0;
      
      if(p_x == p_nDoorX && p_y == p_nDoorY)
	{
	  p_bEnd = true;
	  return hImageChara;
	}
      p_bEnd = false;
      
      return hImageChara;
    }

    /// <summary>
    /// The counter is incremented before use, giving 1 to 11 and then 0. From a fresh start, calls
    /// 1 to 5 show frame 0 and calls 6 to 11 show frame 1. After that, each frame holds for six
    /// calls.
    /// </summary>
    public virtual Image Talk(ref System.Drawing.Point p_ptMargin,
			      ref System.Drawing.Point p_ptSecretMargin)
    {
      p_ptMargin.X = 0;
      p_ptMargin.Y = 0;
      p_ptSecretMargin.X = 8;
      p_ptSecretMargin.Y = 8;

      ++m_nTalkSequence;
      if(m_nTalkSequence == 12)
	m_nTalkSequence = 0;
      if(m_nTalkSequence < 6)
		return m_hArrayImageTLKChara[0];

      return m_hArrayImageTLKChara[1];
    }

    /// <summary>
    /// The counter runs 1 to 31 and then 0, and dividing by 8 picks one of the four stand frames.
    /// Each frame holds for eight calls, except frame 0 on the first pass, which holds for seven.
    /// </summary>
    public virtual Image Stand(ref System.Drawing.Point p_ptMargin,
			      ref System.Drawing.Point p_ptSecretMargin)
    {
      p_ptMargin.X = 0;
      p_ptMargin.Y = 0;
      p_ptSecretMargin.X = 8;
      p_ptSecretMargin.Y = 8;

      ++m_nStandSequence;
      if(m_nStandSequence == 32)
	m_nStandSequence = 0;

      return m_hArrayImageCharStand[m_nStandSequence / 8];
    }

    
    protected virtual void Dispose(bool disposing)
    {
    }
    /// <summary>
    /// Calls the overridable Dispose(true) and suppresses finalization, so subclasses put their
    /// cleanup in the protected overload.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
