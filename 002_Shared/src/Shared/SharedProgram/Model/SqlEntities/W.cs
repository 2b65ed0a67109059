using Shared.PlatformSpecificInterfaces;
using System.Text.Json.Nodes;

namespace Shared.Model.SqlEntities
{
    public enum ProgType
    {
        voc,
        gram,
        conj,
        kj,
        kana
    }
}

namespace Shared.Model
{
    public enum N1QuestionType
    {
        Word,
        Sent
    }
}
