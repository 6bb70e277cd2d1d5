/*
 * Bundles one instance of each repository so callers reach them all through a single DBManager
 * object; each one is created with the manager and its property always returns that same instance.
 */
using AccompanyPC.Models;


namespace AccompanyPC.Sql
{
    public class DBManager
    {
        CompanyRepo _company           = new CompanyRepo();
        UsersRepo _user                = new UsersRepo();
        GuestRepo _guest               = new GuestRepo();
        PatientRepo _patient           = new PatientRepo();
        ManagerRepo _manager           = new ManagerRepo();
        SQLRepo _sql                   = new SQLRepo();

        public CompanyRepo Company { get => _company; }
        public UsersRepo Users { get => _user; }
        public GuestRepo Guest { get => _guest; }
        public PatientRepo Patient { get => _patient; }
        public ManagerRepo Manager { get => _manager; }
        public SQLRepo SQL { get => _sql; }
    }

}
