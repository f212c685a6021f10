namespace MailEssentials.Configuration.Sections
{
}
