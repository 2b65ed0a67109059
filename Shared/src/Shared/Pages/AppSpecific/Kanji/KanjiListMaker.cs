/*
 * Builds the rows of a kanji grid: one title row per level, then rows of kanji cut from a
 * per-level character string. Each GetRows overload picks either the fixed level strings or, in
 * custom review mode, learned-only strings that SetLearnedLists rebuilds from progress records.
 * Both overloads then call AddRows for levels 5 down to 1. The learned strings are static fields
 * shared by every caller, and each custom-review GetRows call overwrites them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Model.SqlEntities;
using Shared.Pages.Rows;

namespace Shared.Pages.AppSpecific.Kanji
{
    public static class KanjiListMaker
    {
        /// <summary>
        /// Fixed character strings, one per level; AddRows walks each one in its stored order, so
        /// that order is the display order when not in custom review mode.
        /// </summary>
        public static string N5KanjiList = "一二三四五六七八九十口日白百千万人分土時週月午年今木田力前後先来男女子父火水金本川山雨花耳手足目北南東西上下中右左私半母毎何友気生魚大天空電車言語名店馬駅道社国外学校入見門間聞書読舌話買行出休食飲立会多小少古辛新安高長円";
        public static string N4KanjiList = "明朝曜昼夜夕去度春夏秋冬色赤青黒家族親姉兄弟妹主体心風海銀肉牛鳥茶味飯室通員犬歌音文服医旅屋英字用世仕院使町物正館場地真紙画悪洋代図工界堂病理漢元意野京開歩走止売計住待始起答持着教動集借死習注急建終勉思考知写映作試帰切者転貸送別運重楽早広強近公有不以同自方研究題事特無品質問的可料業発身台験";
        public static string N3KanjiList = "笑王部彼内実当戦亡忙性対関感定合政取所現最化民相法全情向平成経信面込連原顔機欠次米数美回表声報要変礼神記和引治決太受解市期様活頭組指説能葉流然初在調議直夫選権利制続石進伝加助点産務件命番落付得好違殺置返論示際歳反形光首勝必係由愛老都放確過約状想官交配若資常果呼共残判役他術支両乗済供格打御断式師告深存争覚側飛参突容育構認位達守満消任居予路座客船追背観誰息失良号職識警優投局難種念寄商害頼横増差苦収段俺渡与演備申例働景抜遠絶負福球酒君察望婚単押割限戻科求談降妻岡熱浮等末幸草越登類未規精抱労処退費非喜娘逃探犯薬園疑緒静具席速舞宿程倒寝宅絵破庭婦余訪冷暮腹危許似険財遊雑恐値暗積夢痛富刻鳴欲途曲完願罪陽散掛昨怒留列雪払給敗捕忘晴因折迎悲港責除困閉吸髪束眠易窓祖勤昔便適吹候怖辞否遅煙徒迷洗互才更歯盗慣晩箱到頂杯皆招寒恥疲貧猫誤努幾賛偶泳靴偉";
        public static string N2KanjiList = "軍兵島村戸武城糸総団線設勢党史営府巻介臣蔵造根寺査将改県泉像細谷奥再皿血竹算象清技州貝領橋芸型香里量久境比階区皮波移域周接鉄頃材個協各帯歴冊編衣裏装省税競囲辺河極防低林導森丸胸陸療諸管仲革担効賞星復片並底温軽録腰著乱章殿布角仏永誌減略準委令干刊焼圧額印池庫農板恋羽専逆腕短普岩児毛版宇況被岸超豊含植補暴課跡虫触玉震億肩劇刺述輪浅純薄阪韓固巨講舟般湯捨替央骨齢照層弱築脳航快翌旧筆換群爆捜油叫伸承雲練紹包庁測占混倍乳荒詰栄床則禁順枚厚輸濃簡孫丈黄届絡採傾鼻宝患延律希甘湾沈販欧砂尊紅複泊荷枝依幼斬勇昇寿菜季液券祭袋燃毒札狙脇卒副敬針拝浴悩汚灯坊尻涙停了汗郵幅童埋闇棒貨肌臓塩均湖損膝双軒績姓掘籍珍訓預署漁緑畳咲貿踊封兆柱駐祝炭柔雇乾鋭氷隅募硬塗憎泥脂粉詞筒掃塔賢拾麦刷卵械祈灰召溶磨粒喫机貯匹綿贈凍瓶帽涼秒湿蒸菓耕鉱膚胃挟郊銅鈍缶枯滴符軟濯伺沸曇肯燥零坂畜隻";
        public static string N1KanjiList = "視独士結氏弓乙第保羊義吉井汁張松応態姿宮離基隊素価又撃振証派僕紀統器異護条源影眼企津案巾策宗提刀密司検沢秀興玄率評監崎鮮激徳尚挙志敷系織刈製端遺房街尾株従敵展描修我載響秘攻健康裁隠環爪援故幕督施嫌継障貴整衆及盛恵授弾養驚奈推寸豆為雄弁妙模抗級瞬称華傷筋訳射善黙柄刑節脱厳博奇忠染微標縁壁駆麻甲迫踏討聖典剣症納浜郷惑拠奉壊益句属功賀堀泣憶幹露矢至握儀襲徴丁救陰繰操騒己鬼魔撮携隣宣遣訴茂釣誘核哲豪締鹿就滅仰瀬致伏杉避揺執崩酸銃縄詩廃充鏡仮吐請眺沖躍威屈勘徹斉斎謝艦催舎衝脚虎潮穴怪仙輝緊唇狂奪診債鈴僧掲伯梅看摘項霊垣慢扱如縮詳旦慮雅砲懐愚駄奴銭抑侍宙範潜酔呂亜沼巡臭慶距侵僚悟裂尋旗票稲懸稿盤災尽繁即帳飾沿獲伴狭添剤魅契邪挑免択廊輩虚往趣索匂摩滑裸孝綱邸揚卓墓耐臨献脈芝唱誕貫偽奮桜熟排透棄削奏麗逮誠炎椅寛穂兼飼促彩暖俗傍肝畑峰恩誇網渋魂牧控紛戒没既股脅征覆郡丘佳叔託哀肥朗慎眉拒概顧腐挨拶却荘悔獄滞遇淡購崇唯垂俳斜嬢陥償鑑勧葬焦膨紫鎌倉菌稼譲随遂冒翼凄序扉是賃澄殊緩頑糖煮惨歓喉旨凝圏拭堅壇呉暇塞岳蹴鍵膳罰漏覧漂寂嘆禅酷刃漫矛霧暑猛棚袖壮旬彫鎖潰縦粧慌穏枠謎誉逸惜措琴拍稽礎遭掌鍋据跳縛雷恨顕殖寧湧巧浸隔班甚獣疾塾撲塊絞履苗冗陶励陳猿傘啓劣殴盾衰滝慰蛇癖潤鉢戯腸偏巣宴棟潔膜乏舗睡賭括貢卑貼挿翻枕錯謙蓄拓鼓粋尉粘徐堪冠愉尿顎誓憂糧架芽軸苛蓋盆凶裾幽凡暦腫峠窮擦稚辱嵐憤鬱疎雰肺拘頻豚鍛繊縫把漬紳飽宛崖峡溝朴瓦墨遍濁扇拳堤阻虜鐘剰径培砕絹譜陵痴笛唾塀碁敢胴謡飢欄艶怠欺泡諦餅寮厄瞳渦襟吟衡呈隙懲幣箇醜箸戚紺鋼褒赴妬遮釜茎蔑嗅蜜戴宜殻炊碑痩但奨薦閑錠妨蜂弄罵鉛璧伎曖昧餌岬暫爽諾芯綻訂俵枢肘麓憧酌渇慕婿慨侮該臆桟溺賄汽昭佐媛岐梨滋潟熊衛仁創后尺憲批拡揮樹皇盟磁穀蚕閣陛且丙丹鞄亀享亭伐併侯俊俸倣倫倹偵傑儒克冶准凸凹剖剛劾勅勲匠匿升卸厘叙吏唄唆唐喚喝喪嗣嘱噴嚇囚坑坪堕塁塑塚墜墳墾壌壱奔妃妄妊妥姫姻娠娯婆媒嫁嫡孔孤宰宵寡審尼屯帆帝帥幻庶庸廉廷弊弐弔弥弦弧彰循忌忍恒恭悠悦悼惰愁慈憩憾懇扶抄披抵抹抽拐拙拷搬搭搾摂撤擁擬敏斗斤斥旋旺昆晶暁曹朕朱朽析某柳栓栽桃桑棋棺椎楼槽款殉江汰沙泌泰洞洪浄浦浪涯淑渉渓漆漠漸濫炉烈煩爵牲犠狩猟猶珠瑠璃璽畔畝疫痘痢癒盲睦瞭矯硝硫礁祉祥禍租秩穫窃窒窯竜篤簿粗粛糾紋紡累維緯繕繭罷羅翁耗聴肖肢肪胆胎胞舶艇芋芳菊薪薫藍藤藩藻虐虞虹蚊蛍蛮融衷裕褐覇訟詐詔詠諭諮謀謁謄謹貞賊賓賜賠賦赦践軌較轄迅迭逐逓逝遵遷還那邦郎郭酢酪酬酵醸采釈銘鋳錦錬鎮閥閲闘附陣陪隆隷雌需霜韻須頒餓駒騎騰髄鯨鶏鶴埼栃茨阜串丼乞侶傲僅冥刹剝勃勾呪咽哺喩嘲堆塡妖嫉彙怨恣惧慄憬拉挫捉捗捻摯斑曽柵柿桁梗楷毀氾汎沃淫煎牙玩畏畿痕瘍窟箋籠緻羞羨脊腎腺臼舷萎葛蔽訃詣詮諧貌貪賂踪辣遜遡酎醒錮頓頰骸麺";
        /// <summary>
        /// Rebuilt by SetLearnedLists and read only right after it runs inside GetRows, so their
        /// contents between calls reflect the last custom-review request.
        /// </summary>
        private static string N5KanjiLearnedList = "";
        private static string N4KanjiLearnedList = "";
        private static string N3KanjiLearnedList = "";
        private static string N2KanjiLearnedList = "";
        private static string N1KanjiLearnedList = "";

        /// <summary>
        /// Clears the five learned strings, then sorts every character of every progress record
        /// into the learned string of the first level whose fixed string contains it.
        /// </summary>
        public static void SetLearnedLists(List<Prog> allLearnedProgs)
        {
            N5KanjiLearnedList = "";
            N4KanjiLearnedList = "";
            N3KanjiLearnedList = "";
            N2KanjiLearnedList = "";
            N1KanjiLearnedList = "";
            // An empty list leaves all five learned strings empty, so each level later shows only
            // its title row.
            allLearnedProgs.ForEach((p) =>
            {
                var kanji = p.CLOUDUNID;
                // Only the text before the first pipe is read as kanji; with no pipe the whole
                // value is used, e.g. "日本|x" yields "日本".
                var pipeIdx = kanji.IndexOf("|");
                kanji = pipeIdx > -1 ? kanji.Substring(0, pipeIdx) : kanji;
                // Characters are appended in the order the records are met, not in the
                // fixed-string order, so custom review rows can be ordered differently from the
                // normal grid.
                kanji.ToList().ForEach((c) =>
                {
                    // A character already in a learned string falls through to the next level's
                    // check, so no learned string ever gets the same character twice.
                    if (!N5KanjiLearnedList.Contains(c) && N5KanjiList.Contains(c))
                    {
                        N5KanjiLearnedList += c;
                    }
                    else if (!N4KanjiLearnedList.Contains(c) && N4KanjiList.Contains(c))
                    {
                        N4KanjiLearnedList += c;
                    }
                    else if (!N3KanjiLearnedList.Contains(c) && N3KanjiList.Contains(c))
                    {
                        N3KanjiLearnedList += c;
                    }
                    else if (!N2KanjiLearnedList.Contains(c) && N2KanjiList.Contains(c))
                    {
                        N2KanjiLearnedList += c;
                    }
                    else if (!N1KanjiLearnedList.Contains(c) && N1KanjiList.Contains(c))
                    {
                        N1KanjiLearnedList += c;
                    }

                });
            });
        }

        /// <summary>
        /// Tablet overload: the phone view model slot is passed as null, so AddRows builds every
        /// row against the tablet view model.
        /// </summary>
        public static List<KanjiListRowData> GetRows(
             KanjiTabletGridPageViewModel kanjiListViewModel,
             List<KanjiListRowData> titleRows,
             List<W> firstSingleKjWords,
             List<Prog> allLearnedProgs,
            bool isCustomReviewMode)
        {
            var kanjiRows = new List<KanjiListRowData>();

            var N5KjList = N5KanjiList;
            var N4KjList = N4KanjiList;
            var N3KjList = N3KanjiList;
            var N2KjList = N2KanjiList;
            var N1KjList = N1KanjiList;

            // Custom review swaps each level's source for the learned-only string, so levels with
            // nothing learned produce just a title row.
            if (isCustomReviewMode)
            {
                SetLearnedLists(allLearnedProgs);
                N5KjList = N5KanjiLearnedList;
                N4KjList = N4KanjiLearnedList;
                N3KjList = N3KanjiLearnedList;
                N2KjList = N2KanjiLearnedList;
                N1KjList = N1KanjiLearnedList;
            }

            // Twenty kanji per row on the tablet grid.
            var countPerLine = 20;

            // The title index runs 0 to 4 while the level runs 5 to 1, so titleRows must hold at
            // least five entries in that order.
            AddRows(null, kanjiListViewModel, firstSingleKjWords, kanjiRows, titleRows, allLearnedProgs, countPerLine, 0,
                5, isCustomReviewMode, N5KjList);
            AddRows(null, kanjiListViewModel, firstSingleKjWords, kanjiRows, titleRows, allLearnedProgs, countPerLine, 1,
                4, isCustomReviewMode, N4KjList);
            AddRows(null, kanjiListViewModel, firstSingleKjWords, kanjiRows, titleRows, allLearnedProgs, countPerLine, 2,
                3, isCustomReviewMode, N3KjList);
            AddRows(null, kanjiListViewModel, firstSingleKjWords, kanjiRows, titleRows, allLearnedProgs, countPerLine, 3,
                2, isCustomReviewMode, N2KjList);
            AddRows(null, kanjiListViewModel, firstSingleKjWords, kanjiRows, titleRows, allLearnedProgs, countPerLine, 4,
                1, isCustomReviewMode, N1KjList);

            return kanjiRows;
        }

        /// <summary>
        /// Phone overload; it matches the tablet one except that it fills the other view model slot
        /// and uses a narrower row.
        /// </summary>
        public static List<KanjiListRowData> GetRows(
            KanjiGridPageViewModel kanjiListViewModel,
            List<KanjiListRowData> titleRows,
            List<W> firstSingleKjWords,
            List<Prog> allLearnedProgs,
            bool isCustomReviewMode)
        {
            var kanjiRows = new List<KanjiListRowData>();

            var kanjiList = N5KanjiList;
            var N4KjList = N4KanjiList;
            var N3KjList = N3KanjiList;
            var N2KjList = N2KanjiList;
            var N1KjList = N1KanjiList;

            if (isCustomReviewMode)
            {

                SetLearnedLists(allLearnedProgs);
                kanjiList = N5KanjiLearnedList;
                N4KjList = N4KanjiLearnedList;
                N3KjList = N3KanjiLearnedList;
                N2KjList = N2KanjiLearnedList;
                N1KjList = N1KanjiLearnedList;
            }

            // Eight kanji per row, e.g. a 45-character string becomes rows of 8, 8, 8, 8, 8 and 5.
            var countPerLine = 8;

            AddRows(kanjiListViewModel, null, firstSingleKjWords, kanjiRows, titleRows, allLearnedProgs, countPerLine, 0, 5, isCustomReviewMode, kanjiList);
            AddRows(kanjiListViewModel, null, firstSingleKjWords, kanjiRows, titleRows, allLearnedProgs, countPerLine, 1, 4, isCustomReviewMode, N4KjList);
            AddRows(kanjiListViewModel, null, firstSingleKjWords, kanjiRows, titleRows, allLearnedProgs, countPerLine, 2, 3, isCustomReviewMode, N3KjList);
            AddRows(kanjiListViewModel, null, firstSingleKjWords, kanjiRows, titleRows, allLearnedProgs, countPerLine, 3, 2, isCustomReviewMode, N2KjList);
            AddRows(kanjiListViewModel, null, firstSingleKjWords, kanjiRows, titleRows, allLearnedProgs, countPerLine, 4, 1, isCustomReviewMode, N1KjList
                );

            return kanjiRows;
        }

        /// <summary>
        /// Appends one title row and then one data row per chunk of the given string to kanjiRows.
        /// Exactly one view model is expected to be non-null; the callers always pass the other as
        /// null.
        /// </summary>
        private static void AddRows(KanjiGridPageViewModel kanjiListViewModel, KanjiTabletGridPageViewModel kanjiTabletViewModel, List<W> firstSingleKjWords, List<KanjiListRowData> kanjiRows, List<KanjiListRowData> titleRows,
            List<Prog> allLearnedProgs, int countPerLine, int titleIndex, int jlptLevel, bool isCustomReviewMode, string kanjiList)
        {
            // The title row is added even when the string is empty, so each level keeps its
            // header.
            kanjiRows.Add(titleRows[titleIndex]);

            while (kanjiList.Length > 0)
            {
                // Takes up to countPerLine characters and turns each char into a one-character
                // string for the row.
                var list = kanjiList.Substring(0, Math.Min(countPerLine, kanjiList.Length)).Select(c => c.ToString())
                    .ToList();
                // The two null checks decide which KanjiListRowData constructor is used; if both
                // view models were set, each chunk would produce two rows.
                if (kanjiListViewModel != null)
                {
                    kanjiRows.Add(new KanjiListRowData(kanjiListViewModel, jlptLevel, list, firstSingleKjWords, allLearnedProgs, isCustomReviewMode));
                }

                if (kanjiTabletViewModel != null)
                {
                    kanjiRows.Add(new KanjiListRowData(kanjiTabletViewModel, jlptLevel, list, firstSingleKjWords, allLearnedProgs, isCustomReviewMode));
                }

                // Drops the consumed chunk; when countPerLine is not less than the remaining
                // length the string becomes empty and the loop ends, e.g. the final 5 of 45
                // characters with a width of 8.
                kanjiList = countPerLine < kanjiList.Length ? kanjiList.Substring(countPerLine) : "";
            }
        }
    }
}
