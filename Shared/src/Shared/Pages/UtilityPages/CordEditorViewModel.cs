/*
 * Lets a user place the points of each stroke of a character fetched from the server, then sends
 * them back as a coordinate string. CordEditorViewModel keeps an ordered list of CordInputLineData
 * strokes, each with a start point, zero or more mid points and an end point, plus a current
 * stroke and a current point that touch drags move. Commands step the current point through start,
 * mids and end, append a new stroke after the last end, set a direction code stored on mid points,
 * and add mid points. Sending serialises all strokes with OutputCordString, derives rels from that
 * string, uploads the record, then fetches the next character, which resets the editor to a single
 * new stroke.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.InAppBilling;
using Shared;
using Shared.Controls;
using Shared.Helpers;
using WebModels;

namespace Shared.Pages.UtilityPages;

/// <summary>
/// A single stroke; its mid points keep their insertion order, which is the order they are
/// serialised and stepped through.
/// </summary>
public class CordInputLineData
{
	public CordInputPointData StartPoint = new CordInputPointData(CordType.Start);
	public List<CordInputPointData> MidPoints = new List<CordInputPointData>();
	public CordInputPointData EndPoint = new CordInputPointData(CordType.End);

	/// <summary>
	/// Joins the mid points' CordString values with "|" and no leading or trailing divider: two
	/// mids give "10,20(3)|30,40(6)", and none give an empty string.
	/// </summary>
	public string MidPointString()
	{
		string returnString = "";
		var divider = "";
		foreach (var point in this.MidPoints)
		{
			returnString += divider + point.CordString;
			divider = "|";
		}
		return returnString;
	}

	/// <summary>
	/// Appends the mid point at the end of the list whatever point is selected, and returns it so
	/// the caller can make it current.
	/// </summary>
	public CordInputPointData AddMidPoint(string direction)
	{
		var newPoint = new CordInputPointData(CordType.Mid);
		newPoint.Direction = direction;
		this.MidPoints.Add(newPoint);
		return newPoint;
	}
	
	public void ClearMidPoints()
	{
		this.MidPoints.Clear();
	}
}

/// <summary>
/// One dot of a stroke, shown as a 10 by 10 button with corner radius 5, coloured green for start,
/// orange for mid and red for end.
/// </summary>
public class CordInputPointData
{
	public Button Button;
	public CordType CordType;
	/// <summary>
	/// New dots sit at 500,500 until a touch moves them.
	/// </summary>
	public double X = 500;
	public double Y = 500;
	/// <summary>
	/// "na" means no direction; only mid points get another value, through SetDirection.
	/// </summary>
	public string Direction = "na";
	public CordInputPointData(CordType cordType)
	{
		this.CordType = cordType;
		// Green is the fallback if the type matches none of the three branches.
		var color = Colors.LawnGreen;
		if (cordType == CordType.Start)
		{
			color = Colors.LawnGreen;
		}
		else if (cordType == CordType.Mid)
		{
			color = Colors.Orange;
		}
		else if (cordType == CordType.End)
		{
			color = Colors.Red;
		}
		this.Button = new Button()
		{
			WidthRequest = 10,
			HeightRequest = 10,
			BackgroundColor = color,
			CornerRadius = 5,
		};
	}
	/// <summary>
	/// Truncates X and Y to int and appends the direction in brackets unless it is "na": X 123.9, Y
	/// 45.2 and direction "3" give "123,45(3)".
	/// </summary>
	public string CordString
	{
		get
		{
			if (this.Direction == "na")
			{
				return $"{(int)this.X},{(int)this.Y}";
			}
			return $"{(int)this.X},{(int)this.Y}({this.Direction})"; 
		}
	}
}

/// <summary>
/// Holds the current character record, the strokes being edited and the bindable state of the
/// direction and stroke buttons; touch input arrives through TouchMoved and TouchReleased.
/// </summary>
public class CordEditorViewModel : ViewModel
{
	private CordEditor view;
	private WritingData currentServerData;
	private string inputChar;
	private Cord lastMovedCord;
	/// <summary>
	/// Ordered strokes of the current character; rebuilt by ResetCords and grown by AddNewLine.
	/// </summary>
	private List<CordInputLineData> lines;
	private CordInputLineData currentLine;
	private CordInputPointData currentPoint;
	
	/// <summary>
	/// True until the current dot gets its first touch move, which snaps it to the finger; later
	/// moves only nudge it.
	/// </summary>
	private bool firstMoveForCurrentDot = true;

	private string hintChar;
	private string hintCharFontFamily;
	private int hintCharFontSize;
	private Thickness hintCharMargin;

	private Color leftButtonBackgroundColor;
	private Color upButtonBackgroundColor;
	private Color rightButtonBackgroundColor;
	private Color downButtonBackgroundColor;

	private bool isLeftStrokeButtonVisible;
	private bool isRightStrokeButtonVisible;

	private string leftStrokeButtonText;
	private string rightStrokeButtonText;
	private string midStrokeButtonText;

	/// <summary>
	/// Last direction chosen, recorded even when the current point is not a mid point, so
	/// AddOrangeDot can hand it to the new dot.
	/// </summary>
	private string currentDirection = "na";
	
	/// <summary>
	/// Starts fetching the first record right away; the strokes and InputChar stay unset until it
	/// arrives.
	/// </summary>
	public CordEditorViewModel(INavigation navigation, CordEditor view) : base(navigation)
	{
		this.view = view;
		this.GetNextServerCharFireAndForget();
	}

	/// <summary>
	/// Runs on a background task: waits for the view to reset its touch area, clears the direction
	/// highlight, then rebuilds the strokes; ResetCords leaves one empty stroke selected, which
	/// also refreshes the stroke buttons.
	/// </summary>
	private void ResetAndShowChar()
	{
		Task.Run(async () =>
		{
			await this.view.InitOrResetTouchInputView();
			this.SetDirection("na");
			this.ResetStrokeSelection();
			this.ResetCords();
		});
	}
	
	/// <summary>
	/// Fetches in the background; a null result leaves the current record and strokes as they are.
	/// On success InputChar is set from field j on the main thread before the reset, so ResetCords
	/// copies it into HintChar.
	/// </summary>
	private void GetNextServerCharFireAndForget()
	{
		Task.Run(async () =>
		{
			var serverResult = await Server.ServerHelper.GetNextWritingData();
			if (serverResult != null)
			{
				this.currentServerData = serverResult;
				MainThread.BeginInvokeOnMainThread(() =>
				{
					this.InputChar = this.currentServerData.j;
					this.ResetAndShowChar();
				});
			}
			
		});
	}

	/// <summary>
	/// Each getter call builds a new Command; the same holds for every command property here.
	/// </summary>
	public ICommand NextButtonHit
	{
		get
		{
			return new Command(() =>
			{
				this.GetNextServerCharFireAndForget();
			});
		}
	}
	
	public ICommand ClearOButtonHit
	{
		get
		{
			return new Command(async () =>
			{
			});
		}
	}
	
	public ICommand TestButtonHit
	{
		get
		{
			return new Command(async () =>
			{
			});
		}
	}
	
	public ICommand SendButtonHit
	{
		get
		{
			return new Command(async () =>
			{
				// Does nothing until a record has been fetched.
				if (this.currentServerData == null)
				{
					return;
				}

				var relMaker = new RelativeCreaterHelper();
				
				// The cords string is written first because rels are derived from it; the next
				// record is fetched only after the upload has been awaited.
				this.currentServerData.cords = this.OutputCordString();
				this.currentServerData.rels = relMaker.CreateRels(this.currentServerData.cords);
				await Server.ServerHelper.UpdateWritingData(this.currentServerData);
				this.GetNextServerCharFireAndForget();
			});
		}
	}
	
	public ICommand NextPointHit
	{
		get
		{
			return new Command(() =>
			{
				this.SelectNextDot();
			});
		}
	}
	
	public ICommand OrangePointHit
	{
		get
		{
			return new Command(() =>
			{
				this.AddOrangeDot();
			});
		}
	}
	
	public ICommand GreenPointHit
	{
		get
		{
			return new Command(() =>
			{
				this.SelectGreenDot();
			});
		}
	}
	
	public ICommand RedPointHit
	{
		get
		{
			return new Command(() =>
			{
				this.SelectRedDot();
			});
		}
	}

	/// <summary>
	/// Needs a direction first; with "na" no dot is added. The new dot becomes current but
	/// firstMoveForCurrentDot is left as is, so after an earlier dot was dragged the new one stays
	/// at 500,500 and is only nudged by later moves.
	/// </summary>
	private void AddOrangeDot()
	{
		if (this.currentDirection == "na")
		{
			return;
		}
		this.currentPoint = this.currentLine.AddMidPoint(this.currentDirection);
		this.view.UpdatePointFireAndForget(this.currentPoint);
	}

	/// <summary>
	/// Selects the previous stroke if there is one; on the first stroke nothing happens.
	/// </summary>
	private void GoBackALine()
	{
		var currentIndex = this.lines.IndexOf(this.currentLine);
		if (currentIndex > 0)
		{
			this.SelectLine(this.lines[currentIndex - 1]);
		}
	}
	
	/// <summary>
	/// Selects the next stroke if there is one; unlike SelectNextDot it never creates a stroke.
	/// </summary>
	private void MoveUpALine()
	{
		var currentIndex = this.lines.IndexOf(this.currentLine);
		if (currentIndex < this.lines.Count - 1)
		{
			this.SelectLine(this.lines[currentIndex + 1]);
		}
	}
	
	public string InputChar
	{
		get => this.inputChar;
		set => this.Set(ref this.inputChar, value);
	}

	/// <summary>
	/// Ignored until a point is selected. The first move after a dot is selected places it at the
	/// finger; later moves shift it by one eighth of the finger's movement, so dragging 80 units
	/// right moves it 10.
	/// </summary>
	public void TouchMoved(Cord cord)
	{
		if (this.currentPoint == null)
		{
			return;
		}
		if (this.firstMoveForCurrentDot)
		{
			this.currentPoint.X = cord.xDouble;
			this.currentPoint.Y = cord.yDouble;
			this.view.UpdatePointFireAndForget(this.currentPoint);
			this.firstMoveForCurrentDot = false;
		}
		else if (this.lastMovedCord != null)
		{
			var deltaX = (cord.xDouble - this.lastMovedCord.x);
			var deltaY = (cord.yDouble - this.lastMovedCord.y);
			this.currentPoint.X += deltaX / 8.0;
			this.currentPoint.Y += deltaY / 8.0;
			this.view.UpdatePointFireAndForget(this.currentPoint);
		}
		// After TouchReleased clears this, the first move of a new gesture only records the
		// position and moves nothing.
		this.lastMovedCord = cord;
		
		// Logs the full serialised strokes on every move.
		Console.WriteLine(this.OutputCordString());
	}
	
	public void TouchReleased()
	{
		
		this.lastMovedCord = null;
	}

	public ICommand InputCharReturnCommand
	{
		get
		{
			return new Command(async () =>
			{
				this.ResetAndShowChar();
			});
		}
	}
	
	/// <summary>
	/// Makes the stroke current with its start point selected and refreshes the stroke buttons; the
	/// direction is not changed here.
	/// </summary>
	private void SelectLine(CordInputLineData lineToSelect)
	{
		this.currentLine = lineToSelect;
		this.currentPoint = this.currentLine.StartPoint;
		this.firstMoveForCurrentDot = true;
		this.view.UpdatePointFireAndForget(this.currentLine.StartPoint);
		this.SetStrokeSelectionViews();
	}

	/// <summary>
	/// Steps the selection from start through the mids in order to the end, then on to the next
	/// stroke. Each step resets firstMoveForCurrentDot so the next touch snaps the new dot.
	/// </summary>
	private void SelectNextDot()
	{
		if ((this.currentLine == null) || (this.currentPoint == null))
		{
			return;
		}
		// if we are at the start point, change it to the end point (or first mid point)
		if (((this.currentPoint == this.currentLine.StartPoint) && (this.currentLine.MidPoints.Count == 0)) || 
		    ((this.currentPoint.CordType == CordType.Mid) && (this.currentLine.MidPoints.IndexOf(this.currentPoint) == this.currentLine.MidPoints.Count - 1)))
		{
			// Reached from a start with no mids or from the last mid; end points carry no
			// direction, so the highlight is cleared.
			this.currentPoint = this.currentLine.EndPoint;
			this.SetDirection("na");
			this.firstMoveForCurrentDot = true;
			this.view.UpdatePointFireAndForget(this.currentPoint);
			return;
		}
		
		else if (((this.currentPoint == this.currentLine.StartPoint) && (this.currentLine.MidPoints.Count > 0)))
		{
			this.currentPoint = this.currentLine.MidPoints[0];
			// Restores the mid's stored direction so the buttons show it and AddOrangeDot would
			// reuse it.
			this.SetDirection(this.currentPoint.Direction);
			this.firstMoveForCurrentDot = true;
			this.view.UpdatePointFireAndForget(this.currentPoint);
			return;
		}
		
		else if ((this.currentPoint.CordType == CordType.Mid) && (this.currentLine.MidPoints.IndexOf(this.currentPoint) < this.currentLine.MidPoints.Count - 1))
		{
			var currentIndex = this.currentLine.MidPoints.IndexOf(this.currentPoint);
			this.currentPoint = this.currentLine.MidPoints[currentIndex + 1];
			this.SetDirection(this.currentPoint.Direction);
			this.firstMoveForCurrentDot = true;
			this.view.UpdatePointFireAndForget(this.currentPoint);
			return;
		}
		
		else if (this.currentPoint == this.currentLine.EndPoint)
		{
			// At the end of the last stroke a new stroke is appended; AddNewLine already selects
			// its start point.
			if (this.currentLine == this.lines[this.lines.Count - 1])
			{
				this.AddNewLine();
				this.currentPoint = this.currentLine.StartPoint;
				this.SetDirection("na");
				this.firstMoveForCurrentDot = true;
				this.view.UpdatePointFireAndForget(this.currentPoint);
				return;
			}
			
		}
		if (this.currentPoint == this.currentLine.EndPoint)
		{
			// At the end of an earlier stroke, moves to the following stroke's start; index plus
			// one exists because the last-stroke case returned above.
			var currentIndex = this.lines.IndexOf(this.currentLine);		
			this.SelectLine(this.lines[currentIndex + 1]);
		}
	}

	/// <summary>
	/// Unlike SelectNextDot, this and SelectRedDot leave firstMoveForCurrentDot, the direction and
	/// the view untouched.
	/// </summary>
	private void SelectGreenDot()
	{
		this.currentPoint = this.currentLine.StartPoint;
	}

	private void SelectRedDot()
	{
		this.currentPoint = this.currentLine.EndPoint;	
	}
	
	private void AddNewLine()
	{
		var newLine = new CordInputLineData();
		this.lines.Add(newLine);
		this.SelectLine(newLine);
	}

	/// <summary>
	/// Starts the character over with one empty selected stroke, copies InputChar into the hint and
	/// sets its fixed font, size and margin.
	/// </summary>
	private void ResetCords()
	{
		this.lines = new List<CordInputLineData>();
		this.AddNewLine();
		this.HintChar = this.InputChar;
		this.HintCharFontFamily = "NanumGothic";
		this.HintCharFontSize = 360;
		this.HintCharMargin = new Thickness(0, -20, 0, 0);
	}

	/// <summary>
	/// Groups all starts, all mids and all ends, each split by ";" per stroke: a stroke from 10,20
	/// via 30,40(3) to 50,60 followed by one from 1,2 to 3,4 gives
	/// "[10,20;1,2],[30,40(3);],[50,60;3,4]". A stroke without mids still leaves an empty slot, so
	/// positions line up across the three groups.
	/// </summary>
	private string OutputCordString()
	{
		var startCords = "";
		var midCords = "";
		var endCords = "";
		var lineDivider = "";
		
		foreach (var line in this.lines)
		{
			startCords += lineDivider + line.StartPoint.CordString;
			midCords += lineDivider + line.MidPointString();
			endCords += lineDivider + line.EndPoint.CordString;
			lineDivider = ";";
		}

		return $"[{startCords}],[{midCords}],[{endCords}]";
	}

	public string HintChar
	{
		get => this.hintChar;
		set => this.Set(ref this.hintChar, value);
	}

	public string HintCharFontFamily
	{
		get => this.hintCharFontFamily;
		set => this.Set(ref this.hintCharFontFamily, value);
	}

	public int HintCharFontSize
	{
		get => this.hintCharFontSize;
		set => this.Set(ref this.hintCharFontSize, value);
	}
	
	public Thickness HintCharMargin
	{
		get => this.hintCharMargin;
		set => this.Set(ref this.hintCharMargin, value);
	}

	/// <summary>
	/// Direction codes used by these commands: left "9", right "3", up "0", down "6".
	/// </summary>
	public ICommand LeftButtonHit
	{
		get
		{
			return new Command(() =>
			{
				this.SetDirection("9");
			});
		}
	}
	
	public ICommand RightButtonHit
	{
		get
		{
			return new Command(() =>
			{
				this.SetDirection("3");
			});
		}
	}
	
	public ICommand UpButtonHit
	{
		get
		{
			return new Command(() =>
			{
				this.SetDirection("0");
			});
		}
	}
	
	public ICommand DownButtonHit
	{
		get
		{
			return new Command(() =>
			{
				this.SetDirection("6");
			});
		}
	}

	public Color LeftButtonBackgroundColor
	{
		get => this.leftButtonBackgroundColor;
		set => this.Set(ref this.leftButtonBackgroundColor, value);
	}
	
	public Color UpButtonBackgroundColor
	{
		get => this.upButtonBackgroundColor;
		set => this.Set(ref this.upButtonBackgroundColor, value);
	}
	
	public Color RightButtonBackgroundColor
	{
		get => this.rightButtonBackgroundColor;
		set => this.Set(ref this.rightButtonBackgroundColor, value);
	}
	
	public Color DownButtonBackgroundColor
	{
		get => this.downButtonBackgroundColor;
		set => this.Set(ref this.downButtonBackgroundColor, value);
	}

	/// <summary>
	/// Stores the code only on a mid point but always records it as currentDirection. All four
	/// buttons are cleared first and the matching one is highlighted in a later main-thread call,
	/// so it is what remains; "na" or any other code leaves all four clear.
	/// </summary>
	private void SetDirection(string newDirection)
	{
		if ((this.currentPoint != null) && (this.currentPoint.CordType == CordType.Mid))
		{
			this.currentPoint.Direction = newDirection;
		}
		
		MainThread.BeginInvokeOnMainThread(() =>
		{
			
			this.LeftButtonBackgroundColor = Colors.Transparent;
			this.RightButtonBackgroundColor = Colors.Transparent;
			this.UpButtonBackgroundColor = Colors.Transparent;
			this.DownButtonBackgroundColor = Colors.Transparent;
			
		});
		
		this.currentDirection = newDirection;

		if (newDirection == "na")
		{
			return;
		}
		
		else if (newDirection == "0")
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				this.UpButtonBackgroundColor = Color.FromArgb("#22FFFFFF");
			});
		}
		else if (newDirection == "6")
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				this.DownButtonBackgroundColor = Color.FromArgb("#22FFFFFF");
			});
		}
		else if (newDirection == "9")
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				this.LeftButtonBackgroundColor = Color.FromArgb("#22FFFFFF");
			});
		}
		else if (newDirection == "3")
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				this.RightButtonBackgroundColor = Color.FromArgb("#22FFFFFF");
			});
		}
	}

	public bool IsLeftStrokeButtonVisible
	{
		get => this.isLeftStrokeButtonVisible;
		set => this.Set(ref this.isLeftStrokeButtonVisible, value);
	}

	public bool IsRightStrokeButtonVisible
	{
		get => this.isRightStrokeButtonVisible;
		set => this.Set(ref this.isRightStrokeButtonVisible, value);
	}

	public string LeftStrokeButtonText
	{
		get => this.leftStrokeButtonText;
		set => this.Set(ref this.leftStrokeButtonText, value);
	}
	
	public string RightStrokeButtonText
	{
		get => this.rightStrokeButtonText;
		set => this.Set(ref this.rightStrokeButtonText, value);
	}
	
	public string MidStrokeButtonText
	{
		get => this.midStrokeButtonText;
		set => this.Set(ref this.midStrokeButtonText, value);
	}

	public ICommand LeftStrokeButtonHit
	{
		get
		{
			return new Command(() =>
			{
				this.GoBackALine();
			});
		}
	}
	
	public ICommand RightStrokeButtonHit
	{
		get
		{
			return new Command(() =>
			{
				this.MoveUpALine();
			});
		}
	}

	private void ResetStrokeSelection()
	{
		this.SetStrokeSelectionViews();
	}

	/// <summary>
	/// Numbers strokes from 1. With three strokes and the second selected, both side buttons show,
	/// reading "1" and "3" around "2"; on the first stroke the left button is hidden, on the last
	/// the right one is.
	/// </summary>
	private void SetStrokeSelectionViews()
	{
		if ((this.lines == null) || (this.currentLine == null))
		{
			return;
		}
		
		MainThread.BeginInvokeOnMainThread(() =>
		{
			var selectedLineSelectionNumber = this.lines.IndexOf(this.currentLine) + 1;
			this.IsLeftStrokeButtonVisible = selectedLineSelectionNumber > 1;
			this.IsRightStrokeButtonVisible = selectedLineSelectionNumber < this.lines.Count;
			this.LeftStrokeButtonText = $"{selectedLineSelectionNumber - 1}";
			this.MidStrokeButtonText = $"{selectedLineSelectionNumber}";
			this.RightStrokeButtonText = $"{selectedLineSelectionNumber + 1}";
		});
	}
}
