/*
 * Activates the poll feature receiver against a site and checks the survey it leaves in the root
 * web. The checks cover the base type, the write security value, and the single required choice
 * question with its three answers in order.
 */
using System.Linq;
using GARVEREN.FeatureReceivers;
using Microsoft.SharePoint;
using Xunit;

public class FeatureReceiverTests
{
    [Fact]
    public void ActivatingTheSamplePollCreatesTheSurveyWithItsRequiredQuestion()
    {
        SPSite site = new SPSite("http://localhost");
        // The receiver reaches the site through the feature's Parent.
        new AddSamplePoll().FeatureActivated(new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = site } });

        SPList survey = site.RootWeb.Lists["GARVEREN Sample Survey"];
        Assert.Equal(SPBaseType.Survey, survey.BaseType);
        Assert.Equal(2, survey.WriteSecurity);
        SPFieldChoice question = survey.Fields.Cast<SPField>().OfType<SPFieldChoice>().Single();
        Assert.Equal("Is SharePoint2010 Exciting", question.Title);
        Assert.True(question.Required);
        Assert.Equal(new[] { "Yes", "No", "Cannot Say" }, question.Choices.Cast<string>());
    }
}
