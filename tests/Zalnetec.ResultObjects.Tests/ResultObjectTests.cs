using System;
using Newtonsoft.Json;
using Xunit;
using Zalnetec.ResultObjects;
using Zalnetec.ResultObjects.ProblemDetails;

namespace Zalnetec.ResultObjects.Tests
{
    public enum TestKey
    {
        [ProblemDetail("Nicht gefunden", "Das Streckennetz fehlt.")]
        [ProblemDetailInformation("Erneut importieren.")]
        roadnetwork_network_missing,
        [ProblemDetail("Ungültig", "Die Region ist ungültig.")]
        roadnetwork_region_invalid,
        roadnetwork_region_undocumented,
        [ProblemDetail("Fremd", "Kein bekanntes Präfix.")]
        other_network_foreign,
    }

    public class ResultObjectTests
    {
        [Fact]
        public void ProblemDetailIsBuiltFromTheAttributeAndSerializedInOrder()
        {
            var inner = new ProblemDetail { Title = "inner", Instance = "/inner" };

            var detail = ProblemDetail.Create(TestKey.roadnetwork_network_missing, "/networks/7", inner);

            Assert.Equal("https://wiki.example/index.php/Fehlercodes_(roadnetwork)#roadnetwork_network_missing", detail.Type);
            Assert.Equal("Nicht gefunden", detail.Title);
            Assert.Null(inner.Instance);
            Assert.StartsWith("{\"type\":", JsonConvert.SerializeObject(detail));
            Assert.DoesNotContain("instance", JsonConvert.SerializeObject(inner));
        }

        [Fact]
        public void ProblemDetailRejectsCodesWithoutAttributeOrKnownPrefix()
        {
            Assert.Throws<Exception>(() => ProblemDetail.Create(TestKey.roadnetwork_region_undocumented, "/"));
            Assert.Throws<NotImplementedException>(() => ProblemDetail.Create(TestKey.other_network_foreign, "/"));
        }

        [Fact]
        public void DocumentationListsCodesByCategory()
        {
            var doc = DocumentationGenerator.GenerateDocumentation<TestKey>(false);

            Assert.Equal("==network==", doc.Substring(0, 11));
            Assert.Equal(1, doc.Split(new[] { "==region==" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("===Nicht gefunden===", doc);
            Assert.Contains("<code id=\"roadnetwork_network_missing\">", doc);
            Assert.Contains("'''Informationen:''' Erneut importieren.", doc);
            Assert.DoesNotContain("roadnetwork_region_undocumented", doc);
            Assert.Throws<Exception>(() => DocumentationGenerator.GenerateDocumentation<TestKey>(true));
        }
    }
}
