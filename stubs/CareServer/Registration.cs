// Stand-in for the app's registration service (RegistrationService/Customer.asmx), which can't be had:
// tablet settings per customer ID for the app's Import Settings page (import.xaml.cs, protocol §3.1).
namespace CareServer;

// Registration-service functions, found by the dispatcher like Functions.
public static class Registration
{
    // PLAIN reply: one row of the customer's tablet_setup columns (all but customer_id, in table
    // order, so at least 37). An unknown ID gets the failure form: "This customer ID is not recognised".
    public static string GetTabletSetupEx(Req r)
    {
        string[] row = r.Db.Rows("select * from tablet_setup where customer_id = @p0", r.Arg("ID").Trim()).FirstOrDefault();
        return row == null ? Reply.Fail : Reply.Row(row.Skip(1));
    }
}
