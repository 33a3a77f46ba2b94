// Stand-in for the app's care server (which can't be had): risk-assessment attachments and policies
// and procedures (protocol §3.3; raattachments, ppattachments). A download is one row: [0] the file's
// bytes as UPPERCASE hex (a BLOB reads as such), [1] its path.
namespace CareServer;

public static partial class Functions
{
    // The service user's attachments (service version above 1028): [0] description.
    public static string RAAttachmentsDescriptions2(Req r) =>
        Reply.Rows(r.Db.Rows("select description from ra_attachments where client_id = @p0 order by description", r.Int("id")));

    // Older services: the attachments of all service users.
    public static string RAAttachmentsDescriptions(Req r) =>
        Reply.Rows(r.Db.Rows("select distinct description from ra_attachments order by description"));

    public static string RiskAssessmentAttachments(Req r) =>
        Reply.Rows(r.Db.Rows("select bytes, path from ra_attachments where client_id = @p0 and description = @p1", r.Int("id"), r.Arg("desc")));

    public static string PoliciesAndProceduresDescriptions(Req r) =>
        Reply.Rows(r.Db.Rows("select description from policies order by description"));

    public static string PoliciesAndProcedures(Req r) =>
        Reply.Rows(r.Db.Rows("select bytes, path from policies where description = @p0", r.Arg("desc")));
}
