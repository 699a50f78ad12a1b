/*
 * Supplies custom-painted settings widgets: a muted single-line text readout, a minus/entry/plus
 * number stepper held between a fixed minimum and maximum, a two-state switch whose drawing is
 * driven by a 0-to-1 animated value, a text row that hosts that switch plus an optional delete
 * button revealed on hover, a section caption with an optional button that calls back a supplied
 * action, and a plain data holder for badge-carrying list entries. The row forwards its switch's
 * toggled callback outward, and its click handler routes through the switch's PerformClick so the
 * same enabled check and notification apply. Every callback list is changed through a
 * compare-and-swap retry loop.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using App.Text;
namespace App.Widgets { 
/// <summary>
/// Not selectable, so it never takes focus. The I-beam cursor is only a visual cue, since nothing
/// here handles text selection.
/// </summary>
internal sealed class TextDisplay:Control{public TextDisplay() { SetStyle(ControlStyles.UserPaint|ControlStyles.ResizeRedraw|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer,true); SetStyle(ControlStyles.Selectable,false); BackColor=Theme.SurfaceWhite; Cursor=Cursors.IBeam; }
/// <summary>
/// Painting is fully custom, so without this invalidate a new Text would not appear until some
/// other repaint.
/// </summary>
protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }
/// <summary>
/// NoPrefix shows an ampersand literally instead of as a mnemonic underline, and SingleLine with
/// EndEllipsis cuts long text with an ellipsis rather than wrapping.
/// </summary>
protected override void OnPaint(PaintEventArgs e) { e.Graphics.Clear(BackColor); Theme.DrawText(e.Graphics,Text,Font,ClientRectangle,Theme.InkMuted,TextFormatFlags.EndEllipsis|TextFormatFlags.NoPrefix|TextFormatFlags.SingleLine); }
/// <summary>
/// One specific window message is answered with -1 and not passed to the base handler. Every other
/// message takes the normal path.
/// </summary>
protected override void WndProc(ref Message m) { if(m.Msg==0x0084){m.Result=(IntPtr)(-1); return;} base.WndProc(ref m); } }
/// <summary>
/// SetValue clamps first. With minimum 1 and maximum 10, SetValue(15) stores 10 and the buttons
/// step by one within that range. It returns early only when both the number and the box text
/// already match, so it also rewrites stale text. Typed text is accepted only when it parses, lies
/// within range and differs from the current value. With the same range, typing 12 leaves the value
/// unchanged, and leaving the box puts the last accepted value back. The add and remove methods
/// retry their compare-and-swap until no other change slipped in between the read and the swap.
/// </summary>
internal sealed class NumberSpinner:FlowLayoutPanel{private readonly int minimum;private readonly int maximum;private Action valueChanged;private readonly InputField input=new InputField(StringPool.GetString18(),false,0);private int currentValue=1;public NumberSpinner(int minimum,int maximum){this.minimum=minimum;this.maximum=maximum;AutoSize=true;WrapContents=false;Margin=new Padding(0,0,Theme.ScaleInt(10),Theme.ScaleInt(8));BackColor=Theme.SurfaceWhite;AnimatedButton decrementButton=new AnimatedButton(StringPool.GetString31(),ButtonVariant.Secondary,null){Width=Theme.ScaleInt(30),Margin=new Padding(0)};decrementButton.DoubleClickSuppressed=true;AnimatedButton incrementButton=new AnimatedButton(StringPool.GetString32(),ButtonVariant.Secondary,null){Width=Theme.ScaleInt(30),Margin=new Padding(Theme.ScaleInt(4),0,0,0)};incrementButton.DoubleClickSuppressed=true;input.Width=Theme.ScaleInt(46);input.Margin=new Padding(Theme.ScaleInt(4),0,0,0);input.InnerTextBox().TextAlign=HorizontalAlignment.Center;input.Text=StringPool.GetString33();decrementButton.Click+=new EventHandler(this.OnDecrementClick);incrementButton.Click+=new EventHandler(this.OnIncrementClick);input.InnerTextBox().TextChanged+=new EventHandler(this.OnInputTextChanged);input.InnerTextBox().Leave+=new EventHandler(this.OnInputLeave);Controls.Add(decrementButton);Controls.Add(input);Controls.Add(incrementButton);}public int GetMinimum(){return minimum;}public int GetMaximum(){return maximum;}public void AddValueChanged(Action handler){Action current=valueChanged;Action snapshot;do{snapshot=current;Action combined=(Action)Delegate.Combine(snapshot,handler);current=System.Threading.Interlocked.CompareExchange(ref valueChanged,combined,snapshot);}while(!ReferenceEquals(current,snapshot));}public void RemoveValueChanged(Action handler){Action current=valueChanged;Action snapshot;do{snapshot=current;Action remaining=(Action)Delegate.Remove(snapshot,handler);current=System.Threading.Interlocked.CompareExchange(ref valueChanged,remaining,snapshot);}while(!ReferenceEquals(current,snapshot));}public int GetValue(){return currentValue;}public void SetValue(int newValue){int clamped=Math.Max(GetMinimum(),Math.Min(GetMaximum(),newValue));if(clamped==currentValue&&input.Text==clamped.ToString()){return;}currentValue=clamped;input.Text=clamped.ToString();valueChanged?.Invoke();}private void OnDecrementClick(object sender,EventArgs e){SetValue(currentValue-1);}private void OnIncrementClick(object sender,EventArgs e){SetValue(currentValue+1);}private void OnInputTextChanged(object sender,EventArgs e){int parsed;if(int.TryParse(input.Text,out parsed)&&parsed>=GetMinimum()&&parsed<=GetMaximum()&&parsed!=currentValue){currentValue=parsed;valueChanged?.Invoke();}}private void OnInputLeave(object sender,EventArgs e){input.Text=currentValue.ToString();}}
/// <summary>
/// The animation value runs from 0 (off) to 1 (on). OnPaint reads it to place the knob and blend
/// the track colour.
/// </summary>
internal sealed class ToggleSwitch:Control{private readonly AnimatedValue animation;private bool isChecked;private Action<bool> toggled;public ToggleSwitch(){SetStyle(ControlStyles.UserPaint|ControlStyles.SupportsTransparentBackColor|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer,true);animation=new AnimatedValue(this,0.18f);BackColor=Color.Transparent;Size=new Size(Theme.ScaleInt(36),Theme.ScaleInt(20));Cursor=Cursors.Hand;}
/// <summary>
/// Retries until the delegate read at the start is still the stored one at the moment of the swap,
/// so concurrent subscriptions are not lost.
/// </summary>
public void AddToggled(Action<bool> handler){Action<bool> current=toggled;Action<bool> snapshot;do{snapshot=current;Action<bool> combined=(Action<bool>)Delegate.Combine(snapshot,handler);current=System.Threading.Interlocked.CompareExchange(ref toggled,combined,snapshot);}while(!ReferenceEquals(current,snapshot));}
public void RemoveToggled(Action<bool> handler){Action<bool> current=toggled;Action<bool> snapshot;do{snapshot=current;Action<bool> remaining=(Action<bool>)Delegate.Remove(snapshot,handler);current=System.Threading.Interlocked.CompareExchange(ref toggled,remaining,snapshot);}while(!ReferenceEquals(current,snapshot));}
/// <summary>
/// Jumps straight to the end position through SnapTo and raises no toggled callback, which suits
/// setting the initial state.
/// </summary>
public bool GetChecked(){return isChecked;}public void SetChecked(bool value){isChecked=value;animation.SnapTo(value?1f:0f);}
/// <summary>
/// Animates toward the new state but also raises no toggled callback. Calling it with the current
/// state does nothing.
/// </summary>
public void SetCheckedAnimated(bool value) { if(isChecked==value) { return; } isChecked=value; animation.SetTarget(value?1f:0f); }
/// <summary>
/// Goes through OnClick, so the enabled check, the state flip and the toggled callback all apply as
/// for a real mouse click.
/// </summary>
public void PerformClick() { OnClick(EventArgs.Empty); }
/// <summary>
/// The base call runs first, so Click subscribers are notified even when disabled. Only an enabled
/// switch flips and reports its new state.
/// </summary>
protected override void OnClick(EventArgs e) { base.OnClick(e); if(!Enabled) { return; } isChecked=!isChecked; animation.SetTarget(isChecked?1f:0f); toggled?.Invoke(isChecked); }
/// <summary>
/// The track is inset by one pixel. Its knob travels from track.X+2 to
/// track.X+2+(track.Width-knob-4). At unit scale and 36x20, the track is 34x18 and the knob is 14,
/// so the knob moves from x=3 (progress 0) through 11 (0.5) to 19 (1).
/// </summary>
protected override void OnPaint(PaintEventArgs e) { Graphics g=e.Graphics; Theme.ApplyQualitySettings(g); float progress=animation.CurrentValue; RectangleF track=new RectangleF(1,1,Width-2,Height-2); using(GraphicsPath path=Theme.CreatePillPath(track)) using(SolidBrush trackBrush=new SolidBrush(Enabled?Theme.Blend(Theme.NeutralMid,Theme.BrandGreen,progress):Theme.BorderGray)) {g.FillPath(trackBrush,path);} float knobSize=track.Height-Theme.ScaleFloat(4f); float knobX=track.X+Theme.ScaleFloat(2f)+(track.Width-knobSize-Theme.ScaleFloat(4f))*progress; using(SolidBrush knobBrush=new SolidBrush(Color.White)) {g.FillEllipse(knobBrush,knobX,track.Y+Theme.ScaleFloat(2f),knobSize,knobSize);} } }
/// <summary>
/// The mouse handlers are attached after both children are added, so the switch and the optional
/// delete button each keep the row's hover effect alive. iconButton stays null when showIconButton
/// is false, and layout and paint check for that.
/// </summary>
internal sealed class LabeledToggle:Control{private readonly AnimatedValue hover;private readonly HoverIconButton iconButton;private Action<bool> toggled;private Action deleteClicked;private readonly ToggleSwitch toggle=new ToggleSwitch();public LabeledToggle(string text,bool isChecked,bool isEnabled,bool showIconButton){SetStyle(ControlStyles.UserPaint|ControlStyles.ResizeRedraw|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer,true);hover=new AnimatedValue(this,0.2f);Text=text;Font=Theme.GetFont(9f,FontStyle.Regular);Height=Theme.ScaleInt(32);Margin=new Padding(0,0,0,Theme.ScaleInt(2));BackColor=Theme.SurfaceWhite;toggle.SetChecked(isChecked);toggle.Enabled=isEnabled;toggle.AddToggled(new Action<bool>(OnToggled));Controls.Add(toggle);if(showIconButton){iconButton=new HoverIconButton(IconKind.Delete,Theme.InkMuted,Theme.DangerRed,Theme.DangerTint,StringPool.GetString34());iconButton.Click+=new EventHandler(this.OnIconButtonClick);Controls.Add(iconButton);}foreach(Control child in Controls){child.MouseEnter+=new EventHandler(OnChildMouseEnter);child.MouseLeave+=new EventHandler(OnChildMouseLeave);}}
public void AddToggled(Action<bool> handler){Action<bool> current=toggled;Action<bool> snapshot;do{snapshot=current;Action<bool> combined=(Action<bool>)Delegate.Combine(snapshot,handler);current=System.Threading.Interlocked.CompareExchange(ref toggled,combined,snapshot);}while(!ReferenceEquals(current,snapshot));}
public void RemoveToggled(Action<bool> handler){Action<bool> current=toggled;Action<bool> snapshot;do{snapshot=current;Action<bool> remaining=(Action<bool>)Delegate.Remove(snapshot,handler);current=System.Threading.Interlocked.CompareExchange(ref toggled,remaining,snapshot);}while(!ReferenceEquals(current,snapshot));}
public void AddDeleteClicked(Action handler){Action current=deleteClicked;Action snapshot;do{snapshot=current;Action combined=(Action)Delegate.Combine(snapshot,handler);current=System.Threading.Interlocked.CompareExchange(ref deleteClicked,combined,snapshot);}while(!ReferenceEquals(current,snapshot));}
public void RemoveDeleteClicked(Action handler){Action current=deleteClicked;Action snapshot;do{snapshot=current;Action remaining=(Action)Delegate.Remove(snapshot,handler);current=System.Threading.Interlocked.CompareExchange(ref deleteClicked,remaining,snapshot);}while(!ReferenceEquals(current,snapshot));}
/// <summary>
/// Forwards to SetCheckedAnimated, so changing the state from code never raises this row's toggled
/// callback.
/// </summary>
public void SetChecked(bool value){toggle.SetCheckedAnimated(value);}
/// <summary>
/// Lays out right to left: a 4-pixel edge, then the icon button if present, a 4-pixel gap, then the
/// switch. Both are centred vertically.
/// </summary>
protected override void OnLayout(LayoutEventArgs e) { base.OnLayout(e); int right=Width-Theme.ScaleInt(4); if(iconButton!=null){iconButton.Location=new Point(right-iconButton.Width,(Height-iconButton.Height)/2); right=iconButton.Left-Theme.ScaleInt(4);} toggle.Location=new Point(right-toggle.Width,(Height-toggle.Height)/2); }
protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); hover.SetTarget(1f); }
/// <summary>
/// The row also receives MouseLeave when the pointer moves onto one of its own children. The hover
/// only fades once the pointer is truly outside the client area.
/// </summary>
protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); if(!ClientRectangle.Contains(PointToClient(MousePosition))) { hover.SetTarget(0f); } }
/// <summary>
/// A click on the row's empty area toggles the switch, but only while the switch is enabled.
/// </summary>
protected override void OnClick(EventArgs e) { base.OnClick(e); if(toggle.Enabled) { toggle.PerformClick(); } }
/// <summary>
/// The hover tint's alpha is 255 times the progress, so halfway through the fade it is 127. The
/// delete icon becomes visible only once the progress passes 0.3, and the label fills the space
/// from 8 pixels in to 8 pixels before the switch.
/// </summary>
protected override void OnPaint(PaintEventArgs e) { Graphics g=e.Graphics; Theme.ApplyQualitySettings(g); g.Clear(BackColor); float progress=hover.CurrentValue; if(progress>0){ using(GraphicsPath path=Theme.CreateRoundedPath(new RectangleF(0,0,Width-1,Height-1),Theme.ScaleFloat(7f))) using(SolidBrush brush=new SolidBrush(Color.FromArgb((int)(255*progress),Theme.TintGreenWhite))) {g.FillPath(brush,path);} } int textRight=toggle.Left-Theme.ScaleInt(8); Theme.DrawText(g,Text,Font,new Rectangle(Theme.ScaleInt(8),0,textRight-Theme.ScaleInt(8),Height),toggle.Enabled?Theme.InkDark:Theme.InkMuted,TextFormatFlags.EndEllipsis|TextFormatFlags.NoPrefix|TextFormatFlags.VerticalCenter); if(iconButton!=null){iconButton.Visible=progress>0.3f;} }
private void OnToggled(bool value){toggled?.Invoke(value);}private void OnIconButtonClick(object sender,EventArgs e){deleteClicked?.Invoke();}private void OnChildMouseEnter(object sender,EventArgs e){hover.SetTarget(1f);}private void OnChildMouseLeave(object sender,EventArgs e){if(!ClientRectangle.Contains(PointToClient(MousePosition))){hover.SetTarget(0f);}}}
/// <summary>
/// A null toggleAll returns before the button is created, leaving toggleAllButton null for layout
/// and paint. withSeparator adds a 12-unit band above the normal 30-unit height.
/// </summary>
internal sealed class SectionHeader:Control{private readonly AnimatedButton toggleAllButton;private readonly int separatorHeight;public SectionHeader(string text,Action toggleAll,bool withSeparator=false){SetStyle(ControlStyles.UserPaint|ControlStyles.ResizeRedraw|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer,true);Text=text;Font=Theme.GetEmphasisFont(8.5f);separatorHeight=withSeparator?Theme.ScaleInt(12):0;Height=Theme.ScaleInt(30)+separatorHeight;Margin=new Padding(0,Theme.ScaleInt(6),0,Theme.ScaleInt(2));BackColor=Theme.SurfaceWhite;if(toggleAll==null){return;}toggleAllButton=new AnimatedButton(StringPool.GetString35(),ButtonVariant.Ghost,null){Font=Theme.GetFont(8f,FontStyle.Regular),Height=Theme.ScaleInt(26),Margin=Padding.Empty};toggleAllButton.Width=toggleAllButton.GetPreferredWidth()-Theme.ScaleInt(6);toggleAllButton.Click+=new EventHandler(delegate { toggleAll(); });TooltipHelper.SetTooltip(toggleAllButton,StringPool.GetString36());Controls.Add(toggleAllButton);}
/// <summary>
/// Right-aligns the button and centres it in the area below the separator band. With no separator,
/// a 30 height and a 26-high button, it lands at y=2.
/// </summary>
protected override void OnLayout(LayoutEventArgs e) { base.OnLayout(e); if(toggleAllButton!=null) { toggleAllButton.Location=new Point(Width-toggleAllButton.Width,separatorHeight+(Height-separatorHeight-toggleAllButton.Height)/2); } }
/// <summary>
/// The separator line runs through the middle of its band. A 6-unit square marker at x=2 is centred
/// on the caption's mid line, and the text spans from 14 units in to 4 units before the button, or
/// to the full width.
/// </summary>
protected override void OnPaint(PaintEventArgs e) { Graphics g=e.Graphics; Theme.ApplyQualitySettings(g); g.Clear(BackColor); if(separatorHeight>0){using(Pen pen=new Pen(Theme.BorderGray,Theme.ScaleFloat(1f))){g.DrawLine(pen,0,separatorHeight/2,Width,separatorHeight/2);}} int centerY=separatorHeight+(Height-separatorHeight)/2; using(SolidBrush brush=new SolidBrush(Theme.BrandGreen)){g.FillRectangle(brush,Theme.ScaleInt(2),centerY-Theme.ScaleInt(3),Theme.ScaleInt(6),Theme.ScaleInt(6));} int textRight=toggleAllButton==null?Width:toggleAllButton.Left-Theme.ScaleInt(4); Theme.DrawText(g,Text,Font,new Rectangle(Theme.ScaleInt(14),separatorHeight,textRight-Theme.ScaleInt(14),Height-separatorHeight),Theme.InkMid,TextFormatFlags.EndEllipsis|TextFormatFlags.NoPrefix|TextFormatFlags.VerticalCenter); }}
/// <summary>
/// The selected and hovered setters are private, so the constructor leaves both false and only
/// Create changes them, always marking the item selected. checkState is a three-state value that
/// starts null. Badges returns the stored array itself, which is empty when no badges were passed.
/// </summary>
internal sealed class BadgedItem {private bool isSelected;private bool isHovered;private bool? checkState;private readonly string title;private readonly string description;private readonly (string Text,Color Color)[] badges;public BadgedItem(string title,string description,params (string Text,Color Color)[] badges){this.title=title;this.description=description;this.badges=badges;}public static BadgedItem Create(string title,string description,bool isHovered,params (string Text,Color Color)[] badges){BadgedItem item=new BadgedItem(title,description,badges);item.SetIsSelected(true);item.SetIsHovered(isHovered);return item;}public bool GetIsSelected(){return isSelected;}private void SetIsSelected(bool value){isSelected=value;}public bool GetIsHovered(){return isHovered;}private void SetIsHovered(bool value){isHovered=value;}public bool? GetCheckState(){return checkState;}public void SetCheckState(bool? value){checkState=value;}public string GetTitle(){return title;}public string GetDescription(){return description;}public (string Text,Color Color)[] Badges{get{return badges;}}}}
