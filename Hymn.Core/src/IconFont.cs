namespace Hymn
{
	/// <summary>
	/// Represents the FontAwesome PRO lib.
	/// </summary>
	public class IconFont
	{
		/// <summary>
		/// Holds the shared instance handed out by Default. The glyph codes above lie in the
		/// Unicode Private Use Area, so they show as icons only in a font that maps those code
		/// points.
		/// </summary>
		private static IconFont defaultInstance;

		/// <summary>
		/// square regular
		/// </summary>
		public const string SquareRegular = "\uE6A4";

		/// <summary>
		/// square solid
		/// </summary>
		public const string SquareSolid = "\uE6A3";

		/// <summary>
		/// check-square regular
		/// </summary>
		public const string CheckSquareRegular = "\uE65E";

		/// <summary>
		/// check-square solid
		/// </summary>
		public const string CheckSquareSolid = "\uE65F";

		/// <summary>
		/// dot-circle solid
		/// </summary>
		public const string DotCircleSolid = "\uE672";

		/// <summary>
		/// dot-circle regular
		/// </summary>
		public const string DotCircleRegular = "\uE66E";

		/// <summary>
		/// circle regular
		/// </summary>
		public const string CircleRegular = "\uE668";

		/// <summary>
		/// circle solid
		/// </summary>
		public const string CircleSolid = "\uE66B";

		/// <summary>
		/// check-circle regular
		/// </summary>
		public const string CheckCircleRegular = "\uE66A";

		/// <summary>
		/// check-circle solid
		/// </summary>
		public const string CheckCircleSolid = "\uE663";

		/// <summary>
		/// file solid
		/// </summary>
		public const string FileSolid = "\uE6A6";

		/// <summary>
		/// file regular
		/// </summary>
		public const string FileRegular = "\uE6A5";

		/// <summary>
		/// folder-open solid
		/// </summary>
		public const string FolderSolid = "\uE66F";

		/// <summary>
		/// folder-open regular
		/// </summary>
		public const string FolderRegular = "\uE68D";

		/// <summary>
		/// plus
		/// </summary>
		public const string Plus = "\uE6A2";

		/// <summary>
		/// angle-left
		/// </summary>
		public const string AngleLeft = "\uE6A1";

		/// <summary>
		/// angle-right
		/// </summary>
		public const string AngleRight = "\uE69E";

		/// <summary>
		/// angle-down
		/// </summary>
		public const string AngleDown = "\uE697";

		/// <summary>
		/// angle-up
		/// </summary>
		public const string AngleUp = "\uE660";

		/// <summary>
		/// align-justify
		/// </summary>
		public const string AlignJustify = "\uE6A0";

		/// <summary>
		/// align-center
		/// </summary>
		public const string AlignCenter = "\uE69D";

		/// <summary>
		/// align-right
		/// </summary>
		public const string AlignRight = "\uE69C";

		/// <summary>
		/// align-left
		/// </summary>
		public const string AlignLeft = "\uE694";

		/// <summary>
		/// trash regular
		/// </summary>
		public const string TrashRegular = "\uE69F";

		/// <summary>
		/// trash solid
		/// </summary>
		public const string TrashSolid = "\uE69A";

		/// <summary>
		/// amilia
		/// </summary>
		public const string Amilia = "\uE69B";

		/// <summary>
		/// step-forward
		/// </summary>
		public const string StepForward = "\uE699";

		/// <summary>
		/// step-backward
		/// </summary>
		public const string StepBackward = "\uE686";

		/// <summary>
		/// play
		/// </summary>
		public const string Play = "\uE67D";

		/// <summary>
		/// pause
		/// </summary>
		public const string Pause = "\uE679";

		/// <summary>
		/// play circle solid
		/// </summary>
		public const string PlayCircleSolid = "\uE67B";

		/// <summary>
		/// play circle regular
		/// </summary>
		public const string PlayCircleRegular = "\uE695";

		/// <summary>
		/// stop circle solid
		/// </summary>
		public const string StopCircleSolid = "\uE68A";

		/// <summary>
		/// stop circle regular
		/// </summary>
		public const string StopCircleRegular = "\uE688";

		/// <summary>
		/// thumbs up solid
		/// </summary>
		public const string ThumbsUpSolid = "\uE698";

		/// <summary>
		/// thumbs up regular
		/// </summary>
		public const string ThumbsUpRegular = "\uE692";

		/// <summary>
		/// thumbs down regular
		/// </summary>
		public const string ThumbsDownRegular = "\uE68E";

		/// <summary>
		/// thumbs down solid
		/// </summary>
		public const string ThumbsDownSolid = "\uE68B";

		/// <summary>
		/// user circle regular
		/// </summary>
		public const string UserCircleRegular = "\uE696";

		/// <summary>
		/// user circle solid
		/// </summary>
		public const string UserCircleSolid = "\uE693";

		/// <summary>
		/// times circle solid
		/// </summary>
		public const string TimesCircleSolid = "\uE691";

		/// <summary>
		/// times circle regular
		/// </summary>
		public const string TimesCircleRegular = "\uE690";

		/// <summary>
		/// sync
		/// </summary>
		public const string Sync = "\uE68F";

		/// <summary>
		/// search
		/// </summary>
		public const string Search = "\uE683";

		/// <summary>
		/// search plus
		/// </summary>
		public const string SearchPlus = "\uE689";

		/// <summary>
		/// search minus
		/// </summary>
		public const string SearchMinus = "\uE680";

		/// <summary>
		/// share
		/// </summary>
		public const string Share = "\uE685";

		/// <summary>
		/// star solid
		/// </summary>
		public const string StarSolid = "\uE684";

		/// <summary>
		/// star regular
		/// </summary>
		public const string StarRegular = "\uE682";

		/// <summary>
		/// save solid
		/// </summary>
		public const string SaveSolid = "\uE681";

		/// <summary>
		/// save regular
		/// </summary>
		public const string SaveRegular = "\uE67E";

		/// <summary>
		/// plus-circle
		/// </summary>
		public const string PlusCircle = "\uE67F";

		/// <summary>
		/// heart regular
		/// </summary>
		public const string HeartRegular = "\uE678";

		/// <summary>
		/// heart solid
		/// </summary>
		public const string HeartSolid = "\uE677";

		/// <summary>
		/// microphone
		/// </summary>
		public const string Microphone = "\uE676";

		/// <summary>
		/// minus-circle
		/// </summary>
		public const string MinusCircle = "\uE675";

		/// <summary>
		/// music
		/// </summary>
		public const string Music = "\uE674";

		/// <summary>
		/// info-circle
		/// </summary>
		public const string InfoCircle = "\uE673";

		/// <summary>
		/// chevron-circle-right
		/// </summary>
		public const string ChevronCircleRight = "\uE671";

		/// <summary>
		/// chevron-circle-up
		/// </summary>
		public const string ChevronCircleUp = "\uE666";

		/// <summary>
		/// chevron-circle-left
		/// </summary>
		public const string ChevronCircleLeft = "\uE661";

		/// <summary>
		/// chevron-circle-down
		/// </summary>
		public const string ChevronCircleDown = "\uE662";

		/// <summary>
		/// chevron-right
		/// </summary>
		public const string ChevronRight = "\uE670";

		/// <summary>
		/// chevron-left
		/// </summary>
		public const string ChevronLeft = "\uE669";

		/// <summary>
		/// chevron-up
		/// </summary>
		public const string ChevronUp = "\uE665";

		/// <summary>
		/// chevron-down
		/// </summary>
		public const string ChevronDown = "\uE664";

		/// <summary>
		/// comment-alt solid
		/// </summary>
		public const string CommentAltSolid = "\uE66D";

		/// <summary>
		/// comment-alt regular
		/// </summary>
		public const string CommentAltRegular = "\uE66C";

		/// <summary>
		/// cog
		/// </summary>
		public const string Cog = "\uE667";

		/// <summary>
		/// caret-left
		/// </summary>
		public const string CaretLeft = "\uE65D";

		/// <summary>
		/// caret-right
		/// </summary>
		public const string CaretRight = "\uE659";

		/// <summary>
		/// caret-up
		/// </summary>
		public const string CaretUp = "\uE655";

		/// <summary>
		/// caret-down
		/// </summary>
		public const string CaretDown = "\uE65B";

		/// <summary>
		/// bookmark solid
		/// </summary>
		public const string BookmarkSolid = "\uE65C";

		/// <summary>
		/// bookmark regular
		/// </summary>
		public const string BookmarkRegular = "\uE65A";

		/// <summary>
		/// arrows-alt-v
		/// </summary>
		public const string ArrowsAltV = "\uE658";

		/// <summary>
		/// arrows-alt-h
		/// </summary>
		public const string ArrowsAltH = "\uE657";

		/// <summary>
		/// arrows-alt
		/// </summary>
		public const string ArrowsAlt = "\uE651";

		/// <summary>
		/// arrow-circle-left
		/// </summary>
		public const string ArrowCircleLeft = "\uE656";

		/// <summary>
		/// arrow-circle-right
		/// </summary>
		public const string ArrowCircleRight = "\uE654";

		/// <summary>
		/// arrow-circle-up
		/// </summary>
		public const string ArrowCircleUp = "\uE64F";

		/// <summary>
		/// arrow-circle-down
		/// </summary>
		public const string ArrowCircleDown = "\uE64E";

		/// <summary>
		/// arrow-left
		/// </summary>
		public const string ArrowLeft = "\uE650";

		/// <summary>
		/// arrow-right
		/// </summary>
		public const string ArrowRight = "\uE652";

		/// <summary>
		/// arrow-up
		/// </summary>
		public const string ArrowUp = "\uE653";

		/// <summary>
		/// arrow-down
		/// </summary>
		public const string ArrowDown = "\uE64D";

		/// <summary>
		/// arrow-left light
		/// </summary>
		public const string ArrowLeftLight = "\uE6D5";

		/// <summary>
		/// arrow-right light
		/// </summary>
		public const string ArrowRightLight = "\uE6D3";

		/// <summary>
		/// arrow-up light
		/// </summary>
		public const string ArrowUpLight = "\uE6D4";

		/// <summary>
		/// arrow-down light
		/// </summary>
		public const string ArrowDownLight = "\uE6D2";

		/// <summary>
		/// recycle
		/// </summary>
		public const string Recycle = "\uE6D0";

		/// <summary>
		/// user regular
		/// </summary>
		public const string UserRegular = "\uE6CE";

		/// <summary>
		/// user solid
		/// </summary>
		public const string UserSolid = "\uE6CD";

		/// <summary>
		/// undo
		/// </summary>
		public const string Undo = "\uE6CB";

		/// <summary>
		/// undo-alt
		/// </summary>
		public const string UndoAlt = "\uE6C7";

		/// <summary>
		/// redo-alt
		/// </summary>
		public const string RedoAlt = "\uE6C2";

		/// <summary>
		/// redo
		/// </summary>
		public const string Redo = "\uE6C1";

		/// <summary>
		/// upload
		/// </summary>
		public const string Upload = "\uE6C9";

		/// <summary>
		/// sync-alt
		/// </summary>
		public const string SyncAlt = "\uE6C8";

		/// <summary>
		/// sticky-note solid
		/// </summary>
		public const string StickyNoteSolid = "\uE6C6";

		/// <summary>
		/// sticky-note regular
		/// </summary>
		public const string StickyNoteRegular = "\uE6C4";

		/// <summary>
		/// random
		/// </summary>
		public const string Random = "\uE6C5";

		/// <summary>
		/// history
		/// </summary>
		public const string History = "\uE6C3";

		/// <summary>
		/// file-download
		/// </summary>
		public const string FileDownload = "\uE6C0";

		/// <summary>
		/// file-upload
		/// </summary>
		public const string FileUpload = "\uE6BF";

		/// <summary>
		/// pen-square
		/// </summary>
		public const string PenSquare = "\uE6BE";

		/// <summary>
		/// pen
		/// </summary>
		public const string Pen = "\uE6BD";

		/// <summary>
		/// expand
		/// </summary>
		public const string Expand = "\uE6BA";

		/// <summary>
		/// expand-arrows-alt
		/// </summary>
		public const string ExpandArrowsAlt = "\uE6BC";

		/// <summary>
		/// exclamation
		/// </summary>
		public const string Exclamation = "\uE6B7";

		/// <summary>
		/// exclamation-triangle
		/// </summary>
		public const string ExclamationTriangle = "\uE6BB";

		/// <summary>
		/// exclamation-circle
		/// </summary>
		public const string ExclamationCircle = "\uE6B9";

		/// <summary>
		/// edit solid
		/// </summary>
		public const string EditSolid = "\uE6B8";

		/// <summary>
		/// ellipsis-h
		/// </summary>
		public const string EllipsisH = "\uE6B6";

		/// <summary>
		/// ellipsis-v
		/// </summary>
		public const string EllipsisV = "\uE6B5";

		/// <summary>
		/// edit regular
		/// </summary>
		public const string EditRegular = "\uE6B4";

		/// <summary>
		/// cross
		/// </summary>
		public const string Cross = "\uE6B3";

		/// <summary>
		/// download
		/// </summary>
		public const string Download = "\uE6B2";

		/// <summary>
		/// copy solid
		/// </summary>
		public const string CopySolid = "\uE6B1";

		/// <summary>
		/// copy regular
		/// </summary>
		public const string CopyRegular = "\uE6AD";

		/// <summary>
		/// copyright regular
		/// </summary>
		public const string CopyrightRegular = "\uE6B0";

		/// <summary>
		/// copyright solid
		/// </summary>
		public const string CopyrightSolid = "\uE6AF";

		/// <summary>
		/// alarm-clock
		/// </summary>
		public const string AlarmClock = "\uE6AE";

		/// <summary>
		/// alarm-clock solid
		/// </summary>
		public const string AlarmClockSolid = "\uE6AC";

		/// <summary>
		/// alarm-clock regular
		/// </summary>
		public const string AlarmClockRegular = "\uE6AB";

		/// <summary>
		/// cloud-upload
		/// </summary>
		public const string CloudUploadAlt = "\uE6AA";

		/// <summary>
		/// cloud-download
		/// </summary>
		public const string CloudDownloadAlt = "\uE6A8";

		/// <summary>
		/// clone solid
		/// </summary>
		public const string CloneSquare = "\uE6A9";

		/// <summary>
		/// clone regular
		/// </summary>
		public const string CloneRegular = "\uE6A7";

		/// <summary>
		/// home
		/// </summary>
		public const string HomeAlt = "\uE6CA";

		/// <summary>
		/// bars
		/// </summary>
		public const string BarsLight = "\uE6D1";

		/// <summary>
		/// bars
		/// </summary>
		public const string BarsRegular = "\uE6CF";

		/// <summary>
		/// bars
		/// </summary>
		public const string BarsSolid = "\uE6CC";

		/// <summary>
		/// list
		/// </summary>
		public const string ListLight = "\uE6D6";

		/// <summary>
		/// list
		/// </summary>
		public const string ListRegular = "\uE6D8";

		/// <summary>
		/// list
		/// </summary>
		public const string ListSolid = "\uE6D7";

		/// <summary>
		/// plus
		/// </summary>
		public const string PlusLight = "\uE6DE";

		/// <summary>
		/// plus
		/// </summary>
		public const string PlusRegular = "\uE6DC";

		/// <summary>
		/// plus
		/// </summary>
		public const string PlusSolid = "\uE6DB";

		/// <summary>
		/// minus
		/// </summary>
		public const string MinusLight = "\uE6D9";

		/// <summary>
		/// minus
		/// </summary>
		public const string MinusRegular = "\uE6DD";

		/// <summary>
		/// minus
		/// </summary>
		public const string MinusSolid = "\uE6DA";

		/// <summary>
		/// times
		/// </summary>
		public const string TimesLight = "\uE6E2";

		/// <summary>
		/// times
		/// </summary>
		public const string TimesRegular = "\uE6E4";

		/// <summary>
		/// times
		/// </summary>
		public const string TimesSolid = "\uE6E3";

		/// <summary>
		/// check
		/// </summary>
		public const string CheckLight = "\uE6DF";

		/// <summary>
		/// check
		/// </summary>
		public const string CheckRegular = "\uE6E0";

		/// <summary>
		/// check
		/// </summary>
		public const string CheckSolid = "\uE6E1";

		/// <summary>
		/// caret-circle-up
		/// </summary>
		public const string CaretCircleUpLight = "\uE6EB";

		/// <summary>
		/// caret-circle-right
		/// </summary>
		public const string CaretCircleRightLight = "\uE6EA";

		/// <summary>
		/// caret-circle-down
		/// </summary>
		public const string CaretCircleDownLight = "\uE6E9";

		/// <summary>
		/// caret-circle-left
		/// </summary>
		public const string CaretCircleLeftLight = "\uE6E8";

		/// <summary>
		/// caret-circle-up
		/// </summary>
		public const string CaretCircleUpRegular = "\uE6E5";

		/// <summary>
		/// caret-circle-right
		/// </summary>
		public const string CaretCircleRightRegular = "\uE68C";

		/// <summary>
		/// caret-circle-down
		/// </summary>
		public const string CaretCircleDownRegular = "\uE6E7";

		/// <summary>
		/// caret-circle-left
		/// </summary>
		public const string CaretCircleLeftRegular = "\uE6E6";

		/// <summary>
		/// Gets the default instance of the IconFont
		/// </summary>
		public static IconFont Default
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				// Created on first access. Later calls return the same object.
				if (defaultInstance == null)
				{
					defaultInstance = new IconFont();
				}

				return defaultInstance;
			}
		}

		/// <summary>
		/// Still public, so instances other than Default can be created. The class has no instance
		/// state, so they all behave alike.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public IconFont()
		{
		}
	}
}
