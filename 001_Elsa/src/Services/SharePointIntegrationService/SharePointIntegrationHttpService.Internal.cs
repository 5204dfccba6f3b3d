using Newtonsoft.Json;

namespace Elsa.Services.SharePointIntegrationService
{
    public partial class SharePointIntegrationHttpService
    {
        // 요청 직렬화·응답 역직렬화에 쓰는 공통 설정입니다(camelCase 속성 이름, null 값 생략).
        private static readonly Newtonsoft.Json.JsonSerializerSettings SnakeCaseSettings = new()
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };
    }
}
