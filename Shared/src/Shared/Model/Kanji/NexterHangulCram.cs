/*
 * Chooses the quiz mode for a Hangul character from its cram progress and the Hangul answer-format
 * settings. When writing is enabled and available, GetNext follows a fixed ladder of drawing and
 * keyboard modes by progress; otherwise it shows the character first, then alternates
 * English-to-character and character-to-English modes by the parity of the progress. The private
 * helpers map the format settings to modes and fall back to non-drawing modes when writing data is
 * missing.
 */
using System;
using Shared.Model.SqlEntities;

namespace Shared.Model;

public static class NexterHangulCram
{
	public static QuizMode GetNext(Random random, K k, int prog)
	{
		// Writing ladder: 0 gives KanaDraw100, 1 KanaDraw70, 2 KanaKeyboard, 3 KanaDraw20 and 4 or
		// more KanaDraw0.
		if (UseWritingQuiz(k))
		{
			if (prog == 0)
			{
				return QuizMode.KanaDraw100;
			}
			else if (prog == 1)
			{
				return QuizMode.KanaDraw70;
			}
			else if (prog == 2)
			{
				return QuizMode.KanaKeyboard;
			}
			else if (prog == 3)
			{
				return QuizMode.KanaDraw20;
			}
			else if (prog >= 4)
			{
				return QuizMode.KanaDraw0;
			}
		}
		else
		{
			if (prog == 0)
			{
				return QuizMode.KanaShow;
			}

			// Even progress asks English-to-character and odd progress asks character-to-English,
			// e.g. 2 takes GetEToKQuizMode and 3 GetKToEQuizMode.
			if (prog % 2 == 0)
			{
				return GetEToKQuizMode(random, k, prog);
			}
			else
			{
				return GetKToEQuizMode(random, k, prog);
			}
		}
		// Reached only for a negative progress in the writing branch.
		return GetEToKQuizMode(random, k, prog);
	}

	public static bool UseWritingQuiz(K k)
	{
		// Formats 0 and 3 are the ones that can produce drawing modes in GetEToKQuizMode.
		bool isGaveAnswerEToK = (DB.GetSettings().HANGULETOKANSWERFORMAT == 0 || DB.GetSettings().HANGULETOKANSWERFORMAT == 3);
		bool writingAvailable = WritingAvailableForKana(k);
		return (isGaveAnswerEToK && writingAvailable);
	}

	public static int MaxProgForKana(K k)
	{
		return DB.GetSettings().KANAQUESTIONCOUNT + 1;
	}

	private static QuizMode GetKToEQuizMode(Random random, K k, int prog)
	{
		// 0 gives KanaKToE, 1 SelfGradeKanaKToE, and any other value falls back to KanaKToE.
		int kanaKToEQuizType = DB.GetSettings().HANGULKTOEANSWERFORMAT;

		switch (kanaKToEQuizType)
		{
			case 0:
				return QuizMode.KanaKToE;
			case 1:
				return QuizMode.SelfGradeKanaKToE;
		}
		return QuizMode.KanaKToE;
	}

	private static QuizMode GetEToKQuizMode(Random random, K k, int prog)
	{
		int kanaEToKQuizType = DB.GetSettings().HANGULETOKANSWERFORMAT;

		switch (kanaEToKQuizType)
		{
			case 0:
				return GetDrawingQuizMode(k, prog);
			case 1:
				return QuizMode.KanaKeyboard;
			case 2:
				return QuizMode.KanaEToK;
			case 3:
				// Format 3 picks uniformly among drawing, keyboard and typed English-to-character;
				// other unknown formats fall back to KanaEToK.
				int optionsCount = 3;
				int index = random.Next(optionsCount);
				switch (index)
				{
					case 0:
						return GetDrawingQuizMode(k, prog);
					case 1:
						return QuizMode.KanaKeyboard;
					case 2:
						return QuizMode.KanaEToK;
				}
				break;
		}
		return QuizMode.KanaEToK;
	}

	/// <summary>
	/// Without writing data, progress 0 falls back to KanaShow and later progress to KanaKToE
	/// instead of a drawing mode.
	/// </summary>
	private static QuizMode GetDrawingQuizMode(K k, int prog)
	{
		bool writingAvailable = WritingAvailableForKana(k);

		if (prog == 0)
		{
			return (!writingAvailable) ? QuizMode.KanaShow : QuizMode.KanaDraw100;
		}
		else if (prog == 1 || prog == 2)
		{
			return (!writingAvailable) ? QuizMode.KanaKToE : QuizMode.KanaDraw70;
		}
		else if (prog == 3)
		{
			return (!writingAvailable) ? QuizMode.KanaKToE : QuizMode.KanaDraw20;
		}

		return (!writingAvailable) ? QuizMode.KanaKToE : QuizMode.KanaDraw0;
	}

	private static bool WritingAvailableForKana(K k)
	{
		// Writing needs both CORDS and RELS to be non-empty, and a character with diacritics also
		// needs WRITINGDAKUTEN set to 1.
		bool filesAvailable = (!string.IsNullOrEmpty(k.CORDS) && !string.IsNullOrEmpty(k.RELS));
		bool kanaHasAllowedDiacriticsForWriting = (k.HASDIACRITS == 0 || DB.GetSettings().WRITINGDAKUTEN == 1);
		return (filesAvailable && kanaHasAllowedDiacriticsForWriting);
	}
}
