/*
 * Checks the alarm close-reason dialog and an alarm action's acknowledgement rule by driving
 * CloseAlarmVm and AlarmActionVm directly, with no container. Each test builds its view model,
 * runs commands or sets properties, and asserts the reason text raised through OnAck or the
 * AllowCloseAlarm flag. Sharing the ContainerLocator collection keeps these tests from running in
 * parallel with the others that set the global container.
 */
using Dravavik.Alarms.ViewModels;
using Dravavik.Common.Models;
using Prism.Ioc;
using Xunit;
using Action = Dravavik.Common.Models.Action;

namespace Dravavik.Tests.Alarms;

/// <summary>
/// The rules of the alarm actions (002) that the close and acknowledge dialogs rest on.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class AlarmActionTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with a null extension handed
    /// to ContainerLocator.
    /// </summary>
    public AlarmActionTests() => ContainerLocator.SetContainerExtension(null);

    [Fact]
    public void ClosingSendsTheFixedTextOfReasonsOneAndTwoAndTheCommentOfReasonThree()
    {
        var vm = new CloseAlarmVm();
        string sent = null;
        // The handler's second argument is the reason text; sent keeps the latest one so that each
        // step below can be checked.
        vm.OnAck += (_, reason) => sent = reason;

        // With no reason selected, closing sends reason one's fixed text and ignores the typed
        // argument.
        vm.CloseAlarmCommand.Execute("typed");
        Assert.Equal("Event Handled", sent);
        vm.ReasonSelectionCommand.Execute("2");
        vm.CloseAlarmCommand.Execute("typed");
        Assert.Equal("False Alarm", sent);

        // Reason three needs a comment: closing stays disabled while Comment is empty, and once it
        // is set the comment is the text sent.
        vm.ReasonSelectionCommand.Execute("3");
        Assert.False(vm.CloseAlarmCommand.CanExecute("typed"));
        vm.Comment = "door left open";
        Assert.True(vm.CloseAlarmCommand.CanExecute(vm.Comment));
        vm.CloseAlarmCommand.Execute(vm.Comment);
        Assert.Equal("door left open", sent);
    }

    [Fact]
    public void AnActionWithAMandatoryAcknowledgementBlocksClosingUntilAcknowledged()
    {
        // This action, with one step and one document, requires acknowledgement, and
        // FileDisplayName shows the document's name.
        var action = new AlarmActionVm(new Action
        {
            Id = "a1", ActionName = "Call guard",
            Steps = [new Step { Id = "ac5b419f-5822-458f-a200-37d5d19cfbc9" }],
            Documents = [new Document { Id = "d1", DocumentName = "plan.pdf", DocumentSize = "2 KB" }]
        });
        Assert.True(action.IsAckMandatory);
        Assert.Equal("plan.pdf", action.FileDisplayName);
        Assert.False(action.AllowCloseAlarm);
        action.IsAcknowledged = true;
        Assert.True(action.AllowCloseAlarm);

        // An action with no steps or documents allows closing without any acknowledgement.
        Assert.True(new AlarmActionVm(new Action { Id = "a2" }).AllowCloseAlarm);
    }

    [Fact]
    public void AcknowledgingTellsTheCloseButtonThatClosingIsAllowed()
    {
        var action = new AlarmActionVm(new Action { Id = "a1", Steps = [new Step { Id = "ac5b419f-5822-458f-a200-37d5d19cfbc9" }] });
        // Fails unless setting IsAcknowledged raises PropertyChanged for AllowCloseAlarm.
        Assert.PropertyChanged(action, nameof(AlarmActionVm.AllowCloseAlarm), () => action.IsAcknowledged = true);
    }
}
