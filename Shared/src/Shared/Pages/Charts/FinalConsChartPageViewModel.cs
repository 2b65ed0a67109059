/*
 * Plays recorded Korean syllable sounds for a chart page whose buttons bind to the command
 * properties. Each command passes a fixed syllable string to AudioButtonHit. AudioButtonHit
 * appends a voice suffix chosen from the stored settings and hands the file name to the global
 * audio player. Title is the only bound state, set once from the constructor argument.
 */
using System.Windows.Input;
using SharedClasses;

namespace Shared.Pages.Charts;

public class FinalConsChartPageViewModel : ViewModel
{
    /// <summary>
    /// Backing field for Title; it is written only through Set in the Title setter.
    /// </summary>
    private string title;

    public FinalConsChartPageViewModel(INavigation navigation, string title) : base(
      navigation)
    {
        // Assigning through the property rather than the field routes the initial value through
        // Set as well.
        Title = title;
    }

    public string Title
    {
        get => title;
        set => Set(ref title, value);
    }

    /// <summary>
    /// The settings are read on every press, so a voice change applies to the next tap. VOICEGENDER
    /// 0 picks "_M.mp3" and any other value picks "_F.mp3"; for example "가" with 0 plays "가_M.mp3".
    /// </summary>
    void AudioButtonHit(string audioFile)
    {
        var ext = Model.DB.GetSettings().VOICEGENDER == 0 ? "_M.mp3" : "_F.mp3";
        Global.AudioPlayer.PlayMp3(audioFile + ext);
    }
    
    /// <summary>
    /// Each expression-bodied getter builds a new Command every time the property is read, so the
    /// same property read twice yields two separate instances.
    /// </summary>
    public ICommand kahButtonHit => new Command(async () =>
    {
        AudioButtonHit("가");
    });
    public ICommand nnahButtonHit => new Command(async () =>
    {
        AudioButtonHit("나");
    });
    public ICommand dtahButtonHit => new Command(async () =>
    {
        AudioButtonHit("다");
    });
    public ICommand rlahButtonHit => new Command(async () =>
    {
        AudioButtonHit("라");
    });
    public ICommand mahButtonHit => new Command(async () =>
    {
        AudioButtonHit("마");
    });
    public ICommand bpahButtonHit => new Command(async () =>
    {
        AudioButtonHit("바");
    });
    public ICommand sahButtonHit => new Command(async () =>
    {
        AudioButtonHit("사");
    });
    public ICommand ahButtonHit => new Command(async () =>
    {
        AudioButtonHit("아");
    });
    public ICommand chahButtonHit => new Command(async () =>
    {
        AudioButtonHit("자");
    });
    public ICommand jahButtonHit => new Command(async () =>
    {
        AudioButtonHit("차");
    });
    public ICommand khahButtonHit => new Command(async () =>
    {
        AudioButtonHit("카");
    });
    public ICommand tahButtonHit => new Command(async () =>
    {
        AudioButtonHit("타");
    });
    public ICommand pahButtonHit => new Command(async () =>
    {
        AudioButtonHit("파");
    });
    public ICommand hahButtonHit => new Command(async () =>
    {
        AudioButtonHit("하");
    });

    public ICommand yahButtonHit => new Command(async () =>
    {
        AudioButtonHit("야");
    });
    public ICommand uhButtonHit => new Command(async () =>
    {
        AudioButtonHit("어");
    });
    public ICommand yuhButtonHit => new Command(async () =>
    {
        AudioButtonHit("여");
    });
    public ICommand oughButtonHit => new Command(async () =>
    {
        AudioButtonHit("오");
    });
    public ICommand youghButtonHit => new Command(async () =>
    {
        AudioButtonHit("요");
    });
    public ICommand ooButtonHit => new Command(async () =>
    {
        AudioButtonHit("우");
    });
    public ICommand yooButtonHit => new Command(async () =>
    {
        AudioButtonHit("유");
    });
    public ICommand euButtonHit => new Command(async () =>
    {
        AudioButtonHit("으");
    });
    public ICommand eeButtonHit => new Command(async () =>
    {
        AudioButtonHit("이");
    });
}
