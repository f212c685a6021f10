namespace Gatherer
{
    public class CustomerInfo
    {
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public string Email { get; private set; }
        public string Phone { get; private set; }
        public string Company { get; private set; }
        public string Problem { get; private set; }
        public string CaseNumber { get; private set; }
        public string Language { get; private set; }
        public string Country { get; private set; }

        public CustomerInfo(string FirstName, string LastName, string Email, string Phone, string Company, string Problem, string CaseNumber, string Country, string Language)
        {
            this.FirstName = FirstName;
            this.LastName = LastName;
            this.Email = Email;
            this.Phone = Phone;
            this.Company = Company;
            this.Problem = Problem;
            this.CaseNumber = CaseNumber;
            this.Country = Country;
            this.Language = Language;
        }
    }
}
