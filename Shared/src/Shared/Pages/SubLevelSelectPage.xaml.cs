/*
 * Lists the levels of one tier and opens a lesson page for the chosen level. The page builds its
 * view model from its own Navigation, the tier's sort order and a colour. The view model loads the
 * tier's levels from the database on a background task and wraps each level in a row. It pads the
 * list with a blank row at the top and bottom, then adds the rows to RowDatas on the main thread.
 * RowSelected pushes a LessonSelectPage built from the picked row.
 */
using Microsoft.Maui.ApplicationModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System;
using Shared.Extensions;

namespace Shared.Pages;

public partial class SubLevelSelectPage : ContentPage
{
	public SubLevelSelectPage(int levelSortOrder, Color levelColor)
	{
		InitializeComponent();

		// The view model gets this page's Navigation, so pages pushed from RowSelected go onto
		// this page's stack.
		BindingContext = new SubLevelSelectViewModel(
			Navigation, 
			levelSortOrder, 
			levelColor
        );

	}


    private void ListView_SizeChanged(object sender, EventArgs e)
    {

 

    }
}

public class SubLevelSelectViewModel : ViewModel
{
    public RangeObservableCollection<Shared.Controls.LevelRowData> RowDatas { get; }
    = new RangeObservableCollection<Shared.Controls.LevelRowData>();

    private Color levelColor { get; set; }

    public SubLevelSelectViewModel(
		INavigation navigation, 
        int levelSortOrder,
        Color levelColor
	) : base(navigation)
    {


		// The top and bottom margins come from the iOS safe-area values in Global, and the left
		// and right margins stay 0.
		ListMargins = new Thickness(
			0, 
			Global.TopiOSSafeAreaMargin, 
			0, 
			Global.BotiOSSafeAreaMargin
		);

        this.levelColor = levelColor;

        // use Task.Run because need await, but constructor can't be async
        _ 
            = Task.Run(async () => {await Initialize(levelSortOrder); });
    }

    private async Task Initialize(int levelSortOrder)
    {
        // ConfigureAwait(false) lets the rest of Initialize run off the main thread, which is why
        // the rows are added to RowDatas only through MainThread further down.
        var levelsForTier = (await Model.DB.GetLevelsForTier(levelSortOrder).ConfigureAwait(false)).ToList();

        List<Controls.LevelRowData> levelRowDatas = [];

        // Both blank rows use the first level only as filler, so with no levels no rows of any
        // kind are added. For example, 3 levels give 5 rows: a top blank row, 3 level rows and a
        // bottom blank row.
        if (levelsForTier.Count > 0)
        {
            levelRowDatas.Add(
                item: new Controls.LevelRowData(
                    parentViewModel: this,
                    l: levelsForTier[0],
                    levelColor: levelColor,
                    blankRow: true,
                    topBlankRow: true
                )
            );

        }

        levelsForTier.ForEach(levelDBRef =>
        {

            levelRowDatas.Add(
                    item: new Controls.LevelRowData(
                        parentViewModel: this,
                        l: levelDBRef,
                        levelColor: levelColor,
                        blankRow: false,
                    topBlankRow: false
                    )
            );
        });


        if (levelsForTier.Count > 0)
        {
            levelRowDatas.Add(
                item: new Controls.LevelRowData(
                    parentViewModel: this,
                    l: levelsForTier[0],
                    levelColor: levelColor,
                    blankRow: true,
                    topBlankRow: false
                )
            );

        }

        // The rows are gathered in a local list first and then added in one call, so RowDatas is
        // changed only on the main thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {

            RowDatas.AddRange(levelRowDatas);
        });



    }

    private Thickness listMargins;
    public Thickness ListMargins
    {
        get => listMargins;
        set => Set(ref listMargins, value);
    }

    public void RowSelected(Shared.Controls.LevelRowData selectedLevelRowData)
    {

        // start task to do navigation
        MainThread.BeginInvokeOnMainThread(async () =>
        {

            // The lesson page gets the row's circle colour rather than levelColor, plus the
            // level's pk and its sortOrder as the level number, and the push is not animated.
            await Navigation.PushAsync(
                    page: new LessonSelectPage(
                        levelPk: selectedLevelRowData.l.pk,
                        levelNum: selectedLevelRowData.l.sortOrder,
                        levelColor: selectedLevelRowData.CircleBackgroundColor
                    ),
                    animated: false
                    ).ConfigureAwait(false);
        }
        );
    }
}
