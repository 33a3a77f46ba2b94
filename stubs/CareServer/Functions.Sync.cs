// Stand-in for the app's care server (which can't be had): ClientDataInAreaSync, the Sync reply that
// stores, for the selected areas, what the app's offline pages read (protocol §1.8, §2). Each value
// is exactly the encrypted payload the matching online function replies, under the app's key.
using System.Text;

namespace CareServer;

public static partial class Functions
{
    public static string ClientDataInAreaSync(Req r)
    {
        var items = new StringBuilder();
        string Add(string key, string function, params string[] args)
        {
            var values = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i += 2)
            {
                values[args[i]] = args[i + 1];
            }
            string payload = (string)typeof(Functions).GetMethod(function).Invoke(null, [new Req(function, values, r.Db)]);
            items.Append(payload).Append(":::").Append(key).Append(";;;");
            return payload;
        }
        // The rows of a payload, decrypted as the app does.
        List<string[]> Rows(string payload) => Encoding.UTF8.GetString(Crypto.DecryptBytes(payload)).TrimEnd('\0')
            .Split(";;;", StringSplitOptions.RemoveEmptyEntries).Select(row => row.Split(":::")).ToList();

        foreach (string[] client in Rows(Add("Clients", nameof(AndroidDataInArea), "szAreas", r.Arg("szAreas"))))
        {
            string id = client[1];
            Add("General" + id, nameof(WindowsCEGeneral), "nID", id);
            Add("Medical" + id, nameof(WindowsCEMedical), "nID", id);
            Add("Image" + id, nameof(WindowsCEClientImageFile), "nID", id);
            foreach (string[] evaluation in Rows(Add("Evaluations" + id, nameof(HCAndroidEvaluations), "nID", id)))
            {
                Add("EvaluationItem" + id + ":::" + evaluation[1], nameof(HCEvaluationsItemsFilled), "nID", id, "nEvalID", evaluation[1]);
                string problem = evaluation[0].Replace('/', '_');
                Add("CarePlan" + id + ":::" + problem, nameof(AndroidCarePlans), "nID", id, "szProblem", problem);
            }
            Add("Medication" + id, nameof(WindowsCEMedication), "nID", id);
            foreach (string[] assessment in Rows(Add("RiskAssessments" + id, nameof(AndroidRiskAssessmentsWithFilter), "clientId", id)))
            {
                Add("AssessmentItems" + assessment[1], nameof(AndroidRAItems), "nEvalID", assessment[1]);
                Add("AssessmentWords" + id + ":::" + assessment[0], nameof(AndroidRAAssessments), "nID", id, "szProblem", assessment[0]);
            }
            foreach (string[] assessment in Rows(Add("HealthAssessments" + id, nameof(AndroidHealthAssessmentsWithFilter), "clientId", id)))
            {
                Add("AssessmentItems" + assessment[1], nameof(AndroidRAItems), "nEvalID", assessment[1]);
            }
            foreach (string[] topic in Rows(Add("LifeStory", nameof(AndroidSocialCareItems))))
            {
                Add("LifeStorySection" + id + ":::" + topic[1], nameof(AndroidSocialCareClientSections), "nID", id, "nItemID", topic[1]);
            }
            Add("BodyMapNotes" + id, nameof(AndroidBodyMapNotes), "nID", id);
            Add("Accidents", nameof(WindowsCEAccidentDescriptions), "nID", id);
        }
        foreach (string[] area in Rows(Add("BodyMapAreas", nameof(AndroidBodyMapAreas))))
        {
            Add("BodyMapComments" + area[1], nameof(AndroidBodyMapCommentsFromItem), "nNoteID", area[1]);
        }
        return "Sync;;;" + items + ";;;Sync";
    }
}
